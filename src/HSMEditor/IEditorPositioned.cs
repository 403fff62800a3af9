/*
 * Exposes a settable 2D position for objects placed in an editor.
 */
using UnityEngine;

namespace HSMEditor
{
    public interface IEditorPositioned
    {
        Vector2 Position { get; set; }
    }
}
