using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// Called when the visitor's mood changes to give a new flavor text.
    /// </summary>
    /// <param name="visitor"></param>
    public delegate void IVisitorMoodFlavorDelegate(IVisitor visitor);

    /// <summary>
    /// The target of a relationship inspection.
    /// </summary>
    public interface IVisitor
    {
        /// <summary>
        /// The object or NULL_GUID if it doesn't exist yet.
        /// </summary>
        ObjectGuid ObjectId { get; }

        /// <summary>
        /// The name of this relationship target.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// If <c>true</c>, this visitor is male.
        /// </summary>
        bool IsMale { get; }

        /// <summary>
        /// Occurs when the mood flavor text would be updated.
        /// </summary>
        event IVisitorMoodFlavorDelegate OnMoodFlavorUpdated;

        /// <summary>
        /// The index into the mood flavor arrays.
        /// </summary>
        /// <returns>An index.</returns>
        int CurrentMoodFlavorIndex();

        /// <summary>
        /// Handles the right click event for <paramref name="eventArgs"/>.
        /// </summary>
        /// <param name="eventArgs"></param>
        void OnRightClick(UIMouseEventArgs eventArgs);

        /// <summary>
        /// Handles the left click event for <paramref name="eventArgs"/>.
        /// </summary>
        /// <param name="eventArgs"></param>
        void OnLeftClick(UIMouseEventArgs eventArgs);
    }
}
