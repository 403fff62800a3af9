using UnityEngine;

/// <summary>
/// Gizmos extensions.
/// Describes new helper methods to draw gizmos at run-time or in the Unity editor window.
/// Arrows, points, bounding boxes, e.t.c
/// </summary>
public static class GizmosExtensions
{
         
    #region Functions
      
        #region Cube
         
        /// <summary>
        /// Draws solid but transparent cube.
        /// </summary>
        /// <param name="center">Position of the cube.</param>
        /// <param name="size">Dimension of the cube.</param>
        public static void DrawTransparentCube(Vector3 center, Vector3 size)
        {
            // Call alpha variant with default value.
            DrawTransparentCube(center, size, 0.25F);
        }

        /// <summary>
        /// Draws solid but transparent cube.
        /// </summary>
        /// <param name="center">Position of the cube.</param>
        /// <param name="size">Dimension of the cube.</param>
        /// <param name="alpha">Alpha transparency of the cube.</param>
        public static void DrawTransparentCube(Vector3 center, Vector3 size, float alpha)
        {
            // Store default Gizmo color.
	        Color colorStore = Gizmos.color;
            
            // Draw solid cube
            Color faceColor = new Color(colorStore.r, colorStore.g, colorStore.b, alpha);

                        
	        // Only the alpha is replaced here. The RGB of the caller's current Gizmos.color is
	        // kept, so set Gizmos.color before calling to tint the faces.
	        Gizmos.color = faceColor;
            
            Gizmos.DrawCube(center, size);
                        
            // Draw wire cube
            Gizmos.color = colorStore;
            
            // The outline uses the caller's original color and alpha, so edges stay visible even
            // at low face alpha. Gizmos.color is global state, and this also leaves it as it was
            // on entry.
            Gizmos.DrawWireCube(center, size);

            
        }
        
        #endregion
        
          
        #region Sphere
                 
        /// <summary>
        /// Draws solid but transparent sphere.
        /// </summary>
        /// <param name="center">Position of the sphere.</param>
        /// <param name="radius">Radius of the sphere.</param>
        public static void DrawTransparentSphere(Vector3 center, float radius)
        {
            // Call alpha variant with default value.
            DrawTransparentSphere(center, radius, 0.25F);
        }


        /// <summary>
        /// Draws solid but transparent sphere.
        /// </summary>
        /// <param name="center">Position of the sphere.</param>
        /// <param name="radius">Radius of the sphere.</param>
        /// <param name="alpha">Alpha transparency of the sphere.</param>
        public static void DrawTransparentSphere(Vector3 center, float radius, float alpha)
        {
            // Store default Gizmo color.
	        Color colorStore = Gizmos.color;
            
            // Draw solid sphere.
            Color faceColor = new Color(colorStore.r, colorStore.g, colorStore.b, alpha);

                        
	        // Same scheme as the cube: the caller's RGB with the given alpha is used for the solid
	        // pass.
	        Gizmos.color = faceColor;
            
            Gizmos.DrawSphere(center, radius);
            
            // Draw wire sphere.
            Gizmos.color = colorStore;
            
            // Restoring the stored color before the wire pass also leaves Gizmos.color unchanged
            // for the caller.
            Gizmos.DrawWireSphere(center, radius);

            
        }
                 #endregion
        
         
        #region Arrow
                
        /// <summary>
        /// Draws an arrow between the given positions.
        /// </summary>
        /// <param name="position">Start position.</param>
        /// <param name="target">End position.</param>
        public static void DrawArrow(Vector3 position, Vector3 target)
        {
	        // Camera.current is only set while a camera is rendering, so the camera-facing
	        // overloads belong in gizmo-drawing callbacks.
	        DrawArrow(position, target, Camera.current.transform.forward);
        }
        
        /// <summary>
        /// Draws an arrow between the given positions.
        /// </summary>
        /// <param name="position">Start position.</param>
        /// <param name="target">End position.</param>
        /// <param name="faceCamera">Arrow will always face current camera.</param>
	    public static void DrawArrow(Vector3 position, Vector3 target, bool faceCamera) 
	    {
		    // With faceCamera false the arrow is oriented around world up instead of the view
		    // direction.
		    DrawArrow(position, target, faceCamera ? Camera.current.transform.forward : Vector3.up);
		    
	    }
	    
        /// <summary>
        /// Draws an arrow between the given positions.
        /// </summary>
        /// <param name="position">Start position.</param>
        /// <param name="target">End position.</param>
        /// <param name="up">Arrow will always face this direction.</param>
	    public static void DrawArrow(Vector3 position, Vector3 target, Vector3 up)
	    {	         
		    // Find the direction of the arrow.
		    var direction = target - position;
		
		    // Draw main arrow shape.
		    Gizmos.DrawRay(position, direction);
		    
		    // Calculate offset to generate arrow body shape.
		    float offset = 0.001F;
		    // The offset scales with the arrow length and with the sine of its angle to up. A
		    // 10-unit arrow at right angles to a unit up gives a 0.01 offset. When direction is
		    // parallel to up the cross product is zero and both body rays fall on the main ray.
		    var body = (Vector3.Cross(direction, up) * offset);
		    
		    // Draw arrow body.
		    Gizmos.DrawRay(position + body, direction);
		    // The two side rays run parallel to the main ray and slightly thicken the shaft.
		    Gizmos.DrawRay(position - body, direction);
		    
		    // Draw head.
		    DrawArrowHead(target, direction, up, 0.25F);
    
	    }
	    
        /// <summary>
        /// Draws head for an arrow.
        /// </summary>
        /// <param name="position">End point of the arrow.</param>
        /// <param name="direction">Arrow direction.</param>
	    public static void DrawArrowHead(Vector3 position, Vector3 direction) 
	    {
		    DrawArrowHead(position, direction, Camera.current.transform.forward);
	    }
	    
        /// <summary>
        /// Draws head for an arrow.
        /// </summary>
        /// <param name="position">End point of the arrow.</param>
        /// <param name="direction">Arrow direction.</param>
        /// <param name="up">Arrow will always face this direction.</param>
	    public static void DrawArrowHead(Vector3 position, Vector3 direction, Vector3 up) 
	    {
		    DrawArrowHead(position, direction, up, 0.25F);
		    
	    }
	    
        /// <summary>
        /// Draws head for an arrow.
        /// </summary>
        /// <param name="position">End point of the arrow.</param>
        /// <param name="direction">Arrow direction.</param>
        /// <param name="up">Arrow will always face this direction.</param>
        /// <param name="scale">Head scale to prevent large arrow heads.</param>
	    public static void DrawArrowHead(Vector3 position, Vector3 direction, Vector3 up, float scale)
	    {			
		    // LookRotation points local +z along direction. Yawing by 205 and 155 degrees turns
		    // that vector back to 25 degrees either side of the reverse direction, so each barb
		    // points back from the tip with length scale.
		    Vector3 right = (Quaternion.LookRotation(direction, up) * Quaternion.Euler(0, 205, 0) * new Vector3(0, 0, 1) * scale);
		    Vector3 left = (Quaternion.LookRotation(direction, up) * Quaternion.Euler(0, 155, 0) * new Vector3(0, 0, 1) * scale);
		    
		    // Both barbs start at position, so position must be the arrow's end, not its start.
		    Gizmos.DrawRay(position, right);
		    Gizmos.DrawRay(position, left);
	    }
         #endregion
        
         
        #region Bezier
         
        /// <summary>
        /// Draws a bezier spline with the given tangents as a solid line.
        /// </summary>
        /// <param name="sourcePosition">Start position.</param>
        /// <param name="targetPosition">End position.</param>
        /// <param name="sourceTangent">Start tangent.</param>
        /// <param name="targetTangent">End tangent.</param>
	    public static Vector3[] DrawBezier(Vector3 sourcePosition, Vector3 targetPosition, Vector3 sourceTangent, Vector3 targetTangent)
	    {                 
            // Call internal version with default smoothening level.
            return DrawBezier (sourcePosition, targetPosition, sourceTangent, targetTangent, 1);
	    }
 
         /// <summary>
         /// Draws a bezier spline with the given tangents as a solid line.
         /// </summary>
         /// <param name="sourcePosition">Start position.</param>
         /// <param name="targetPosition">End position.</param>
         /// <param name="sourceTangent">Start tangent.</param>
         /// <param name="targetTangent">End tangent.</param>
         /// <param name="smooth">Smoothening fine tune level.</param>
         public static Vector3[] DrawBezier(Vector3 sourcePosition, Vector3 targetPosition, Vector3 sourceTangent, Vector3 targetTangent, float smooth)
         {
            // Apply offset.
            sourceTangent += sourcePosition;
            // Tangents arrive as offsets from their endpoints. Adding them turns them into the
            // absolute control points P1 and P2 that CalculateBezier expects.
            targetTangent += targetPosition;
            
            // Calculate bezier path.
            Vector3[] lineVertices = CalculateBezier (sourcePosition, targetPosition, sourceTangent, targetTangent, smooth);
            			
            // Iterate over segements.
            for (int i = 1; i < lineVertices.Length; ++i)
            {
                // Consecutive vertices are joined, so N+1 vertices give N line segments.
                Gizmos.DrawLine (lineVertices[i - 1], lineVertices[i]);
            }
            
            
            // The sampled vertices are returned so callers can reuse the path without recomputing
            // it.
            return lineVertices;
    
        }
        
        /// <summary>
        /// Draw a bezier line with arrows.
        /// </summary>
        /// <param name="sourcePosition">Start position.</param>
        /// <param name="targetPosition">End position.</param>
        /// <param name="sourceTangent">Start tangent.</param>
        /// <param name="targetTangent">End tangent.</param>
        /// <param name="smooth">Smoothening fine tune level.</param>
        public static Vector3[] DrawBezierArrows(Vector3 sourcePosition, Vector3 targetPosition, Vector3 sourceTangent, Vector3 targetTangent, float smooth)
        {
            
            // Draw bezier line.
            Vector3[] lineVertices = DrawBezier (sourcePosition, targetPosition, sourceTangent, targetTangent, smooth);
            
            // Draw arrows on each segement.
             for (int i = 1; i < lineVertices.Length; ++i)
            {       
                // Each segment gets a full arrow that uses the Camera.current overload, and its
                // shaft ray is drawn over the curve line.
                DrawArrow (lineVertices[i - 1], lineVertices[i]);
            }
            
            
            return lineVertices;
        
        }
         
        // Calculates a bezier array
        private static Vector3[] CalculateBezier(Vector3 sourcePosition, Vector3 targetPosition, Vector3 sourceTangent, Vector3 targetTangent, float smooth)
        {
            // Control vertices amount.
            int vertexAmt = Mathf.FloorToInt(10 * smooth);
            
            // floor(10 * smooth) is zero or negative for small or negative smooth. Clamping to one
            // segment keeps the division below defined and yields a straight chord from source to
            // target. For example, smooth 1 gives 10 segments and 11 vertices, while smooth 0.05
            // gives 1 segment.
            vertexAmt = Mathf.Max(1, vertexAmt);
            
            // Initialize bezier vertex array;
            Vector3[] bezierVertices = new Vector3[vertexAmt + 1];
        
            // Find bezier vertices.
            for (int vertIndex = 0; vertIndex <= vertexAmt; vertIndex += 1)
            {
                // delta runs from 0 to exactly 1, so the first and last vertices equal
                // sourcePosition and targetPosition.
                float delta = ((float)vertIndex / vertexAmt);
                float deltaInv = 1 - delta;

                // These four weights are the cubic Bernstein basis and always sum to 1.
                float deltaInv3 = deltaInv * deltaInv * deltaInv;
                float deltaInv2Delta3 = 3 * deltaInv * deltaInv * delta;
                float deltaInvDelta23 = 3 * deltaInv * delta * delta;
                float delta3 = delta * delta * delta;

                //B(t) = ((1-t)^3)P0 + 3t(1-t)^2P1 + 3(1-t)t^2P2 + (t^3)P3
                bezierVertices[vertIndex] = (deltaInv3 * sourcePosition) + 
                                                  (deltaInv2Delta3 * sourceTangent) + 
                                                  (deltaInvDelta23 * targetTangent)+ 
                                                  (delta3 * targetPosition);
            }
            
            // Return vertices.
            return bezierVertices;
        }
        
         #endregion
        
        
         
        #region Circle
        
        /// <summary>
        /// Draws a circle with the specified radius and up-direction.
        /// </summary>
        /// <param name="up">Normal direction.</param>
        /// <param name="radius">Circle radius.</param>
        /// <param name="position">Circle position.</param>
        public static void DrawCircle(Vector3 up, float radius, Vector3 position)
        {
            // This overload uses up as given and leaves Gizmos.color untouched. The position-first
            // overloads replace a zero up with world up and manage the color themselves.
            Vector3 _up = up.normalized * radius;
            // Halfway along a slerp between opposite vectors lies a vector at right angles to
            // both. It serves here as the in-plane forward axis.
            Vector3 _forward = Vector3.Slerp(_up, -_up, 0.5f);
            Vector3 _right = Vector3.Cross(_up, _forward).normalized * radius;
            
            // The single-index setter is column-major. Indices 0-2 fill column 0, 4-6 column 1 and
            // 8-10 column 2, so local x, y and z map to _right, _up and _forward. MultiplyPoint3x4
            // ignores the bottom row, which stays zero.
            Matrix4x4 matrix = new Matrix4x4();

            matrix[0] = _right.x;
            matrix[1] = _right.y;
            matrix[2] = _right.z;

            matrix[4] = _up.x;
            matrix[5] = _up.y;
            matrix[6] = _up.z;

            matrix[8] = _forward.x;
            matrix[9] = _forward.y;
            matrix[10] = _forward.z;

            // A local point (cos a, 0, sin a) becomes cos a * _right + sin a * _forward, giving a
            // circle of the given radius in the plane normal to up.
            Vector3 _lastPoint = position + matrix.MultiplyPoint3x4(new Vector3(Mathf.Cos(0), 0, Mathf.Sin(0)));
            Vector3 _nextPoint = Vector3.zero;
             
            // 91 steps of 4 degrees cover 0 to 360 inclusive and close the circle. The first step
            // repeats the start point, so 90 visible segments are drawn.
            for (int i = 0; i < 91; i++)
            {
                _nextPoint.x = Mathf.Cos((i * 4) * Mathf.Deg2Rad);
                _nextPoint.z = Mathf.Sin((i * 4) * Mathf.Deg2Rad);
                _nextPoint.y = 0;

                _nextPoint = position + matrix.MultiplyPoint3x4(_nextPoint);
                Gizmos.DrawLine(_lastPoint, _nextPoint);
                _lastPoint = _nextPoint;
            }
        }
        
        #endregion
         
        
        #region Point
        
        /// <summary>
        /// Draws a point.
        /// </summary>
        /// <param name="position">Point position.</param>
        /// <param name="color">Point color.</param>
        /// <param name="scale">Point scale.</param>
        public static void DrawPoint(Vector3 position, Color color, float scale = 1)
    	{
            // Backup gizmo draw colour.
            var colorStore = Gizmos.color;
            // The caller's color is restored at the end. Each of the three rays starts half a
            // scale out and spans the full scale, centring the cross on position.
            Gizmos.color = color;

    		// Draw point up.
    		Gizmos.DrawRay(position + Vector3.up * (scale * 0.5f), -Vector3.up * scale);
    		
    		// Draw point right.
    		Gizmos.DrawRay(position + Vector3.right * (scale * 0.5f), -Vector3.right * scale);
    		
    		// Draw point forward.
    		Gizmos.DrawRay(position + Vector3.forward * (scale * 0.5f), -Vector3.forward * scale);
    		
    		// Reset.
    		Gizmos.color = colorStore;
    		
    	}

        /// <summary>
        /// Draws a white point.
        /// </summary>
        /// <param name="position">Point position.</param>
        /// <param name="scale">Point scale.</param>
        public static void DrawPoint(Vector3 position, float scale = 1)
    	{
            DrawPoint(position, Color.white, scale);
    	}
    	
	    #endregion
        
        
        #region Bounding Box
    	
	    /// <summary>
	    /// Draws a bouding box.
	    /// </summary>	
	    /// <param name="bounds">Bounding box.</param>
    	/// <param name="color">Color of bounding box.</param>	    
	    public static void DrawBounds(Bounds bounds, Color color)
	    {
            // center of the bounds
            var center = bounds.center;
            
            //bounding points
            // half of the size of the bounds
            float halfWidth = bounds.extents.x;
            // extents are half the bounds size, so each corner is the center plus or minus one
            // extent per axis.
            float halfHeight = bounds.extents.y;
            float halfDepth = bounds.extents.z;
            
            // create points of the bounding box
            Vector3 fwd_top_right = center + new Vector3(halfWidth, halfHeight, halfDepth);
            Vector3 back_top_right = center + new Vector3(halfWidth, halfHeight, -halfDepth);
            Vector3 fwd_top_left = center + new Vector3(-halfWidth, halfHeight, halfDepth);
            Vector3 back_top_left = center + new Vector3 (-halfWidth, halfHeight, -halfDepth);
            Vector3 fwd_bottom_right = center + new Vector3 (halfWidth, -halfHeight, halfDepth);
            Vector3 back_bottom_right = center + new Vector3 (halfWidth, -halfHeight, -halfDepth);
            Vector3 fwd_bottom_left = center + new Vector3 (-halfWidth, -halfHeight, halfDepth);
            Vector3 back_bottom_left = center + new Vector3 (-halfWidth, -halfHeight, -halfDepth);
            
            // Backup gizmo draw colour.
            var colorStore = Gizmos.color;
            Gizmos.color = color;

            // Twelve edges are drawn: four on the top face, four verticals, then four on the
            // bottom face.
            Gizmos.DrawLine(fwd_top_right, fwd_top_left);
            Gizmos.DrawLine(fwd_top_right, back_top_right);
            Gizmos.DrawLine(fwd_top_left, back_top_left);
            Gizmos.DrawLine(back_top_right, back_top_left);
            Gizmos.DrawLine(fwd_top_right, fwd_bottom_right);
            Gizmos.DrawLine(back_top_right, back_bottom_right);
            Gizmos.DrawLine(fwd_top_left, fwd_bottom_left);
            Gizmos.DrawLine(back_top_left, back_bottom_left);
            Gizmos.DrawLine(fwd_bottom_right, fwd_bottom_left);
            Gizmos.DrawLine(fwd_bottom_right, back_bottom_right);
            Gizmos.DrawLine(fwd_bottom_left, back_bottom_left);
            Gizmos.DrawLine(back_bottom_left, back_bottom_right);
            
            // Reset.
            Gizmos.color = colorStore;
	    }

        /// <summary>
        /// Draws a bouding box.
        /// </summary>	
        /// <param name="bounds">Bounding box.</param>
        public static void DrawBounds(Bounds bounds)
        {
            DrawBounds(bounds, Color.white);
        }
    	#endregion


        #region Cube
        
        /// <summary>
        /// Draws a locally aligned cube.
        /// </summary>
        /// <param name="transform">Local alignment transform.</param>
        /// <param name="size">Size of the cube.</param>
        /// <param name="color">Cube color.</param>
        /// <param name="center">Center offset.</param>
        public static void DrawLocalCube(Transform transform, Vector3 size, Color color, Vector3 center = new Vector3())
		{
            // Backup gizmo draw colour.
            Color colorStore = Gizmos.color;
			Gizmos.color = color;
 
		    // center of the bounds
		    Vector3 _center = center;
            
		    //bounding points
		    // half of the size of the bounds
		    float halfWidth = size.x * 0.5f;
		    // Corners are built in the transform's local space around the center offset.
		    // TransformPoint then applies the transform's position, rotation and scale.
		    float halfHeight = size.y * 0.5f;
		    float halfDepth = size.z * 0.5f;
            
            // create points of the bounding box
		    Vector3 fwd_bottom_right = transform.TransformPoint(_center + new Vector3(-halfWidth, -halfHeight, -halfDepth));
		    Vector3 back_bottom_right = transform.TransformPoint(_center + new Vector3(halfWidth, -halfHeight, -halfDepth));
		    Vector3 back_bottom_left = transform.TransformPoint(_center + new Vector3(halfWidth, -halfHeight, halfDepth));
		    Vector3 fwd_bottom_left = transform.TransformPoint(_center + new Vector3(-halfWidth, -halfHeight, halfDepth));
		    
		    Vector3 fwd_top_left = transform.TransformPoint(_center + new Vector3(-halfWidth, halfHeight, -halfDepth));
		    Vector3 back_top_left = transform.TransformPoint(_center + new Vector3(halfWidth, halfHeight, -halfDepth));
		    Vector3 back_top_right = transform.TransformPoint(_center + new Vector3(halfWidth, halfHeight, halfDepth));
		    Vector3 fwd_top_right = transform.TransformPoint(_center + new Vector3(-halfWidth, halfHeight, halfDepth));

		    // The four bottom edges come first, then the four top edges, then the four verticals
		    // joining matching corners.
		    Gizmos.DrawLine(fwd_bottom_right, back_bottom_right);
		    Gizmos.DrawLine(back_bottom_right, back_bottom_left);
		    Gizmos.DrawLine(back_bottom_left, fwd_bottom_left);
		    Gizmos.DrawLine(fwd_bottom_left, fwd_bottom_right);

		    Gizmos.DrawLine(fwd_top_left, back_top_left);
		    Gizmos.DrawLine(back_top_left, back_top_right);
		    Gizmos.DrawLine(back_top_right, fwd_top_right);
		    Gizmos.DrawLine(fwd_top_right, fwd_top_left);
		    
		    Gizmos.DrawLine(fwd_bottom_right, fwd_top_left);
		    Gizmos.DrawLine(back_bottom_right, back_top_left);
		    Gizmos.DrawLine(back_bottom_left, back_top_right);
		    Gizmos.DrawLine(fwd_bottom_left, fwd_top_right);

			// Reset color.
			Gizmos.color = colorStore;
		}

        /// <summary>
        /// Draws a locally aligned cube.
        /// </summary>
        /// <param name="transform">Local alignment transform.</param>
        /// <param name="size">Size of the cube.</param>
        /// <param name="center">Center offset.</param>
        public static void DrawLocalCube(Transform transform, Vector3 size, Vector3 center = new Vector3())
        {
            DrawLocalCube(transform, size, Color.white, center);
        }

        /// <summary>
        /// Draws a locally aligned cube.
        /// </summary>
        /// <param name="space">Local alignment space.</param>
        /// <param name="size">Size of the cube.</param>
        /// <param name="color">Cube color.</param>
        /// <param name="center">Center offset.</param>
        public static void DrawLocalCube(Matrix4x4 space, Vector3 size, Color color, Vector3 center = new Vector3())
        {
             // Backup gizmo draw colour.
            Color colorStore = Gizmos.color;
			Gizmos.color = color;
 
		    // center of the bounds
		    Vector3 _center = center;
            
		    //bounding points
		    // half of the size of the bounds
		    float halfWidth = size.x * 0.5f;
		    // The corners match the Transform overload but are mapped through space with
		    // MultiplyPoint3x4, which ignores any projective part of the matrix.
		    float halfHeight = size.y * 0.5f;
		    float halfDepth = size.z * 0.5f;
            
            // create points of the bounding box
		    Vector3 fwd_bottom_right = space.MultiplyPoint3x4(_center + new Vector3(-halfWidth, -halfHeight, -halfDepth));
		    Vector3 back_bottom_right = space.MultiplyPoint3x4(_center + new Vector3(halfWidth, -halfHeight, -halfDepth));
		    Vector3 back_bottom_left = space.MultiplyPoint3x4(_center + new Vector3(halfWidth, -halfHeight, halfDepth));
		    Vector3 fwd_bottom_left = space.MultiplyPoint3x4(_center + new Vector3(-halfWidth, -halfHeight, halfDepth));
		    
		    Vector3 fwd_top_left = space.MultiplyPoint3x4(_center + new Vector3(-halfWidth, halfHeight, -halfDepth));
		    Vector3 back_top_left = space.MultiplyPoint3x4(_center + new Vector3(halfWidth, halfHeight, -halfDepth));
		    Vector3 back_top_right = space.MultiplyPoint3x4(_center + new Vector3(halfWidth, halfHeight, halfDepth));
		    Vector3 fwd_top_right = space.MultiplyPoint3x4(_center + new Vector3(-halfWidth, halfHeight, halfDepth));

		    Gizmos.DrawLine(fwd_bottom_right, back_bottom_right);
		    Gizmos.DrawLine(back_bottom_right, back_bottom_left);
		    Gizmos.DrawLine(back_bottom_left, fwd_bottom_left);
		    Gizmos.DrawLine(fwd_bottom_left, fwd_bottom_right);

		    Gizmos.DrawLine(fwd_top_left, back_top_left);
		    Gizmos.DrawLine(back_top_left, back_top_right);
		    Gizmos.DrawLine(back_top_right, fwd_top_right);
		    Gizmos.DrawLine(fwd_top_right, fwd_top_left);
		    
		    Gizmos.DrawLine(fwd_bottom_right, fwd_top_left);
		    Gizmos.DrawLine(back_bottom_right, back_top_left);
		    Gizmos.DrawLine(back_bottom_left, back_top_right);
		    Gizmos.DrawLine(fwd_bottom_left, fwd_top_right);

			// Reset color.
			Gizmos.color = colorStore;
        }

        /// <summary>
        /// Draws a locally aligned cube.
        /// </summary>
        /// <param name="space">Local alignment space.</param>
        /// <param name="size">Size of the cube.</param>
        /// <param name="center">Center offset.</param>
        public static void DrawLocalCube(Matrix4x4 space, Vector3 size, Vector3 center = new Vector3())
        {
            DrawLocalCube(space, size, Color.white, center);
        }
    	#endregion


        #region Circle
        
        /// <summary>
        /// Draws a circle with the specified radius and up-direction.
        /// </summary>
        /// <param name="position">Circle position.</param>
        /// <param name="up">Normal direction.</param>
        /// <param name="color">Line color.</param>
        /// <param name="radius">Circle radius.</param>
        public static void DrawCircle(Vector3 position, Vector3 up, Color color, float radius = 1.0f)
        {
            // A zero up falls back to world up. up is rescaled to the radius length, so its
            // incoming length does not matter.
            up = ((up == Vector3.zero ? Vector3.up : up).normalized * radius);
            Vector3 _forward = Vector3.Slerp(up, -up, 0.5f);
            Vector3 _right = Vector3.Cross(up, _forward).normalized * radius;

            // Backup gizmo draw colour.
            Color colorStore = Gizmos.color;
			// default(Color) has all components zero. It is treated as unset and drawn white.
			Gizmos.color = color == default(Color) ? Color.white : color;
            
            Matrix4x4 matrix = new Matrix4x4();
            
            matrix[0] = _right.x;
            matrix[1] = _right.y;
            matrix[2] = _right.z;
            
            matrix[4] = up.x;
            matrix[5] = up.y;
            matrix[6] = up.z;
            
            matrix[8] = _forward.x;
            matrix[9] = _forward.y;
            matrix[10] = _forward.z;
            
            Vector3 _lastPoint = position + matrix.MultiplyPoint3x4(new Vector3(Mathf.Cos(0), 0, Mathf.Sin(0)));
            Vector3 _nextPoint = Vector3.zero;

            // This is the same 91-step, 4-degree loop as the other DrawCircle, closing at 360
            // degrees.
            for (var i = 0; i < 91; i++)
            {
                _nextPoint.x = Mathf.Cos((i * 4) * Mathf.Deg2Rad);
                _nextPoint.z = Mathf.Sin((i * 4) * Mathf.Deg2Rad);
                _nextPoint.y = 0;

                _nextPoint = position + matrix.MultiplyPoint3x4(_nextPoint);
                Gizmos.DrawLine(_lastPoint, _nextPoint);
                _lastPoint = _nextPoint;
            }
            
            // Reset color.
            Gizmos.color = colorStore;
        }
        
        /// <summary>
        /// Draws a circle with the specified radius and up-direction.
        /// </summary>
        /// <param name="position">Circle position.</param>
        /// <param name="color">Line color.</param>
        /// <param name="radius">Circle radius.</param>
        public static void DrawCircle(Vector3 position, Color color, float radius = 1.0f)
        {
            DrawCircle(position, Vector3.up, color, radius);
        }
        
        /// <summary>
        /// Draws a circle with the specified radius and up-direction.
        /// </summary>
        /// <param name="position">Circle position.</param>
        /// <param name="up">Normal direction.</param>
        /// <param name="radius">Circle radius.</param>
        public static void DrawCircle(Vector3 position, Vector3 up, float radius = 1.0f)
        {
            DrawCircle(position, up, Color.white, radius);
        }

        /// <summary>
        /// Draws a circle with the specified radius and up-direction.
        /// </summary>
        /// <param name="position">Circle position.</param>
        /// <param name="radius">Circle radius.</param>
        public static void DrawCircle(Vector3 position, float radius = 1.0f)
        {
            DrawCircle(position, Vector3.up, Color.white, radius);
        }
        #endregion
        
        
         
        #region Cylinder
        
        /// <summary>
        /// Draws a cylinder with a specified start, up-direction and radius
        /// </summary>
        /// <param name="start">Start position.</param>
        /// <param name="end">End position.</param>
        /// <param name="color">Line color.</param>
        /// <param name="radius">Cylinder radius.</param>
        public static void DrawCylinder(Vector3 start, Vector3 end, Color color, float radius = 1)
        {
            // _up carries the axis at radius length. _forward and _right are the two perpendicular
            // radius vectors used for the side lines.
            Vector3 _up = (end - start).normalized * radius;
            Vector3 _forward = Vector3.Slerp(_up, -_up, 0.5f);
            Vector3 _right = Vector3.Cross(_up, _forward).normalized * radius;
            
            // Draws the directional circles and straight lines of this cylinder.
            // Start.
            DrawCircle(start, _up, color, radius);
            
            // End.
            DrawCircle(end, -_up, color, radius);
            
            // Middle.
            DrawCircle((start + end) * 0.5F, _up, color, radius);

            // Backup gizmo draw colour.
            Color colorStore = Gizmos.color;
			// DrawCircle saves and restores the gizmo color itself, so the color is set here only
			// for the straight lines.
			Gizmos.color = color;
            
            // Four side lines join the end circles at right, -right, forward and -forward.
            Gizmos.DrawLine(start + _right, end + _right);
            Gizmos.DrawLine(start - _right, end - _right);
            
            Gizmos.DrawLine(start + _forward, end + _forward);
            Gizmos.DrawLine(start - _forward, end - _forward);
            
            // Crosses over each end cap mark two of its diameters.
            Gizmos.DrawLine(start - _right, start + _right);
            Gizmos.DrawLine(start - _forward, start + _forward);
            
            Gizmos.DrawLine(end - _right, end + _right);
            Gizmos.DrawLine(end - _forward, end + _forward);
            
            // Reset color.
            Gizmos.color = colorStore;
        }
        
        /// <summary>
        /// Draws a cylinder with a specified start, up-direction and radius
        /// </summary>
        /// <param name="start">Start position.</param>
        /// <param name="end">End position.</param>
        /// <param name="radius">Cylinder radius.</param>
        public static void DrawCylinder(Vector3 start, Vector3 end, float radius = 1)
        {
            DrawCylinder(start, end, Color.white, radius);
        }
        #endregion
        
          
        #region Cone
        
        /// <summary>
        /// Draws a cone
        /// </summary>
        /// <param name="position">Start position.</param>
        /// <param name="direction">Start direction.</param>
        /// <param name="color">Color.</param>
        /// <param name="angle">Cone angle.</param>
        public static void DrawCone(Vector3 position, Vector3 direction, Color color, float angle = 45)
        {
            // The length of direction is the cone height. It is kept unnormalized in _normal for
            // positions and normalized below only for the plane and circle normals.
            float _length = direction.magnitude;
            Vector3 _normal = direction;
            // _arbitraryPosition and _up are two axes at right angles to the cone axis, each as
            // long as the axis.
            Vector3 _arbitraryPosition = Vector3.Slerp(_normal, -_normal, 0.5f);
            Vector3 _up = Vector3.Cross(_normal, _arbitraryPosition).normalized * _length;
            direction = direction.normalized;

            // angle is the half-angle from the axis in degrees. angle / 90 slerps from the axis
            // toward a perpendicular, so 45 gives a 45-degree side. Only angles below 90 reach the
            // base plane.
            Vector3 _outer = Vector3.Slerp(_normal, _arbitraryPosition, angle / 90.0f);
            
            // Length of cone side
            // Get end position of the cone base
            float _side = 0;
            // The base plane sits at the tip of direction, facing back toward position. The ray's
            // hit distance is the side length, height / cos(angle). For example, height 2 and
            // angle 45 give about 2.83 and a base radius of 2.
            Plane _plane = new Plane(-direction, position + _normal);
            Ray _ray = new Ray(position, _outer);
            _plane.Raycast(_ray, out _side);

            // Backup gizmo draw colour.
            Color colorStore = Gizmos.color;
			Gizmos.color = color;
            
            // Draw triangles
            Gizmos.DrawRay(position, _outer.normalized * _side);
            // The four side rays run along the cone surface toward the ends of the two
            // perpendicular axes.
            Gizmos.DrawRay(position, Vector3.Slerp(_normal, -_arbitraryPosition, angle / 90.0f).normalized * _side);
            Gizmos.DrawRay(position, Vector3.Slerp(_normal, _up, angle / 90.0f).normalized * _side);
            Gizmos.DrawRay(position, Vector3.Slerp(_normal, -_up, angle / 90.0f).normalized * _side);
            // The base radius is the distance from the base center to the end of the first side
            // ray.
            DrawCircle(position + _normal, direction, color, (_normal - _outer.normalized * _side).magnitude);
            
            
            // Draw Smaller Circle
            DrawCircle(position + _normal * 0.5f, direction, color, (_normal * 0.5f - _outer.normalized * (_side * 0.5f)).magnitude);
            
            // Reset color.
            Gizmos.color = colorStore;
        }

        /// <summary>
        /// Draws a cone
        /// </summary>
        /// <param name="position">Start position.</param>
        /// <param name="direction">Start direction.</param>
        /// <param name="angle">Cone angle.</param>
        public static void DrawCone(Vector3 position, Vector3 direction, float angle = 45)
        {
            DrawCone(position, direction, Color.white, angle);
        }

        /// <summary>
        /// Draws a cone
        /// </summary>
        /// <param name="position">Start position.</param>
        /// <param name="color">Color.</param>
        /// <param name="angle">Cone angle.</param>
        public static void DrawCone(Vector3 position, Color color, float angle = 45)
        {
            // The default direction Vector3.up gives a cone of height 1.
            DrawCone(position, Vector3.up, color, angle);
        }

        /// <summary>
        /// Draws a cone
        /// </summary>
        /// <param name="position">Start position.</param>
        /// <param name="angle">Cone angle.</param>
        public static void DrawCone(Vector3 position, float angle = 45)
        {
            DrawCone(position, Vector3.up, Color.white, angle);
        }
        #endregion
         
        #region Capsule
        
        /// <summary>
        /// Draws a capsule.
        /// </summary>
        /// <param name="start">Start position.</param>
        /// <param name="end">End position.</param>
        /// <param name="color">Line color.</param>
        /// <param name="radius">Capsule radius.</param>
        public static void DrawCapsule(Vector3 start, Vector3 end, Color color, float radius = 1)
        {
            // The axes are taken from the original endpoints. Moving the endpoints below keeps the
            // same axis direction.
            Vector3 _up = (end - start).normalized * radius;
            Vector3 _forward = Vector3.Slerp(_up, -_up, 0.5f);
            Vector3 _right = Vector3.Cross(_up, _forward).normalized * radius;
            
            // Backup gizmo draw colour.
            Color colorStore = Gizmos.color;
			Gizmos.color = color;
            
            float pointOffsetLength = (start - end).magnitude;
            // The hemisphere centers are pulled inward by radius so the caps end at the given
            // start and end. For example, length 4 and radius 1 put the centers 1 from the middle,
            // and the caps reach the original points. When the length is at most 2 * radius, both
            // centers collapse to the middle.
            float radiusOffset = Mathf.Max(0, pointOffsetLength * 0.5f - radius);
            
            Vector3 middle = (end + start) * 0.5f;

            start = middle + (start - middle).normalized * radiusOffset;
            end = middle + (end - middle).normalized * radiusOffset;
            
            // Draws the directional circles and straight lines of this cylinder.
            // Start.
            DrawCircle(start, _up, color, radius);
            
            // End.
            DrawCircle(end, -_up, color, radius);
            

            
            // Side lines join the two cap circles at the four radius vectors.
            Gizmos.DrawLine(start + _right, end + _right);
            Gizmos.DrawLine(start - _right, end - _right);
            
            Gizmos.DrawLine(start + _forward, end + _forward);
            Gizmos.DrawLine(start - _forward, end - _forward);
            
            // Each arc runs in 25 steps from an equator point to the pole: toward -_up at start
            // and toward +_up at end. That gives four quarter-arcs per hemisphere.
            for (int i = 1; i < 26; i++){
                Gizmos.DrawLine(Vector3.Slerp(_right, -_up, i / 25.0f) + start, Vector3.Slerp(_right, -_up, (i - 1) / 25.0f) + start);
                Gizmos.DrawLine(Vector3.Slerp(-_right, -_up, i / 25.0f) + start, Vector3.Slerp(-_right, -_up, (i - 1) / 25.0f) + start);
                Gizmos.DrawLine(Vector3.Slerp(_forward, -_up, i / 25.0f) + start, Vector3.Slerp(_forward, -_up, (i - 1) / 25.0f) + start);
                Gizmos.DrawLine(Vector3.Slerp(-_forward, -_up, i / 25.0f) + start, Vector3.Slerp(-_forward, -_up, (i - 1) / 25.0f) + start);
                
                Gizmos.DrawLine(Vector3.Slerp(_right, _up, i / 25.0f) + end, Vector3.Slerp(_right, _up, (i - 1) / 25.0f) + end);
                Gizmos.DrawLine(Vector3.Slerp(-_right, _up, i / 25.0f) + end, Vector3.Slerp(-_right, _up, (i - 1) / 25.0f) + end);
                Gizmos.DrawLine(Vector3.Slerp(_forward, _up, i / 25.0f) + end, Vector3.Slerp(_forward, _up, (i - 1) / 25.0f) + end);
                Gizmos.DrawLine(Vector3.Slerp(-_forward, _up, i / 25.0f) + end, Vector3.Slerp(-_forward, _up, (i - 1) / 25.0f) + end);
            }
            
            // Reset color.
            Gizmos.color = colorStore;
        }

        /// <summary>
        /// Draws a capsule.
        /// </summary>
        /// <param name="start">Start position.</param>
        /// <param name="end">End position.</param>
        /// <param name="radius">Capsule radius.</param>
        public static void DrawCapsule(Vector3 start, Vector3 end, float radius = 1)
        {
            DrawCapsule(start, end, Color.white, radius);
        }
        #endregion


    #endregion
}
