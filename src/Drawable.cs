/*
 * Keeps one serializable rectangle and derives from it the edge midpoints, the center and the
 * top-left position. Setting Center or Position, or calling ClampPosition, moves the rectangle but
 * keeps its size.
 */
using UnityEngine;


	[System.Serializable]
	public class Drawable
	{		
		[SerializeField] protected string m_name;
		/// <summary>
		/// Not serialized, so it is not saved with the bounds and must be reassigned after loading.
		/// </summary>
		[System.NonSerialized] public Drawable m_parent;
	
		[SerializeField] protected Rect m_bounds;
	
		public static float WindowWidth = 1440f;
		public static float WindowHeight = 1050f;
		public virtual Rect Bounds {
			get {return m_bounds;}
			set {m_bounds = value;}
		}
		
		public virtual Vector3 LeftPoint{
			get{
			
				return new Vector3(m_bounds.x,m_bounds.y+m_bounds.height/2, 0);
			}
		}
		
		public virtual Vector3 RightPoint{
			get{
				return new Vector3(m_bounds.x+m_bounds.width,m_bounds.y+m_bounds.height/2, 0);
			}
		}
		
		public virtual Vector3 CenterPoint{
			get{
				return new Vector3(m_bounds.x+m_bounds.width/2,m_bounds.y+m_bounds.height/2, 0);
			}
		}
		
		public virtual Vector2 Center{
			get{
				return new Vector2(m_bounds.x+m_bounds.width/2,m_bounds.y+m_bounds.height/2);
			}
			set{
				// Moves the origin so the center lands on value while keeping the size: width 100
				// and value.x 300 give x 250.
				m_bounds.x = value.x-m_bounds.width/2;
				m_bounds.y = value.y-m_bounds.height/2;
			}
		}
		
		public virtual Vector2 Position{
			get {
				return new Vector2(m_bounds.x,m_bounds.y);
			}
			set{
				m_bounds = new Rect(value.x,value.y,m_bounds.width,m_bounds.height);
			}
		}
		
		
		
		public virtual Vector2 PositionLocal{
			get {
				return new Vector2(m_bounds.x,m_bounds.y);
				
			}
			set{
				
				
				m_bounds = new Rect(value.x,value.y,m_bounds.width,m_bounds.height);
			}
		}
		
		/// <summary>
		/// Clamps the center, not the edges, so up to half the rectangle may still lie outside r.
		/// </summary>
		public void ClampPosition(Rect r){
			
				var c = Center;
				c.x = Mathf.Clamp(c.x,r.x,r.x+r.width);
				c.y = Mathf.Clamp(c.y,r.y,r.y+r.height);
				Center = c;
		}
		
		public virtual void Draw(){}
	}
