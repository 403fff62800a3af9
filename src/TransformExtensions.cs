using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
 
    public static class TransformExtensions
    {
		public static Transform FindChildByRegex(this Transform transform, string regexFormat)
		{
			return FindChildByRegex(transform, regexFormat, false);
		}

        /// <summary>
        /// Matches by plain substring with string.Contains, so regexFormat is not parsed as a
        /// pattern. GetComponentsInChildren includes transform itself, so the root can be returned.
        /// The first match in that order wins, and the result is null when nothing matches.
        /// </summary>
        public static Transform FindChildByRegex(this Transform transform, string regexFormat, bool includeInactive)
        {
			// Get all transform comps.
            Transform [] children = transform.GetComponentsInChildren<Transform>(includeInactive);
			
			// Iterate and check if name matches.
            for (int i = 0; i < children.Length; i++)
                if (children[i].name.Contains(regexFormat))
                    return children[i];

            return null;
        }


		public static Transform[] FindChildrenByRegex(this Transform transform, string regexFormat)
		{
			return FindChildrenByRegex(transform, regexFormat, false);
		}

        /// <summary>
        /// Uses Regex.IsMatch, so the pattern matches anywhere in the name unless anchored, and an
        /// invalid pattern throws. The root is included. The result is an empty array when nothing
        /// matches.
        /// </summary>
        public static Transform[] FindChildrenByRegex(this Transform transform, string regexFormat, bool includeInactive)
        {
			// Create array output.
			List<Transform> output = new List<Transform>();

			// Get all transform comps.
            Transform [] children = transform.GetComponentsInChildren<Transform>(includeInactive);
			
			// Iterate and check if name matches.
            for (int i = 0; i < children.Length; i++)
                if (Regex.IsMatch(children[i].name, regexFormat))
                    output.Add(children[i]);

            return output.ToArray();
        }

		/// <summary>
		/// Gets the transforms position without the y value.
		/// </summary>
		/// <returns>The position flat.</returns>
		/// <param name="t">Target transform.</param>
		public static Vector3 GetPositionFlat(this Transform t){
			// World position with y zeroed, for comparisons on the horizontal plane.
			return new Vector3 (t.position.x, 0, t.position.z);
		}
    }
