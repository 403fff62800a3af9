/*
 * Describes a state machine connection point that stays fixed after construction: whether it is an
 * entry, its name and index, and the owner holding its position.
 */
namespace HSMEditor
{
    /// <summary>
    /// State machine connection point.
    /// </summary>
    public class ConnectionPoint
    {
        private IPointPositionHolder m_owner;

        /// <summary>
        /// The position holder is kept as Owner with no null check.
        /// </summary>
        public ConnectionPoint(bool isEntry, string name, int pointIndex, IPointPositionHolder positionHolder)
        {
            m_owner = positionHolder;
            Name = name;
            IsEntry = isEntry;
            PointIndex = pointIndex;
        }
        public bool IsEntry { get; private set; }

        public string Name { get; private set; }
 
        public int PointIndex { get; private set; }

        public IPointPositionHolder Owner
        {
            get { return m_owner; }
        }
    }
}
