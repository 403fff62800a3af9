using System.Collections.Generic;

namespace HSMEditor
{
    /// <summary>
    /// A state that can handle editor inter-editor-stf IO
    /// </summary>
    public interface IPointCollection
    {
        /// <summary>
        /// Entry and exit connection points are kept in separate lists so editor wiring never mixes
        /// them.
        /// </summary>
        List<ConnectionPoint> EntryPoints { get; }
        List<ConnectionPoint> ExitPoints { get; }
    }
}
