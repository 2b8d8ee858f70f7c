using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    #region Attributes

    /// <summary>
    /// Data for each opportunity available to the player.
    /// </summary>
    public struct OpportunityData
    {
        /// <summary>
        /// Unique Simulator-system assigned ID for opportunity.
        /// </summary>
        public ulong mGuid;

        /// <summary>
        /// Indicates if opportunity may be done multiple times.
        /// </summary>
        public bool mIsRepeatable;

        /// <summary>
        /// Opportunity title.
        /// </summary>
        public string mName;

        /// <summary>
        /// Opportunity objective and reward text.
        /// </summary>
        public string mDescription;

        /// <summary>
        /// Current progress.
        /// </summary>
        public List<string> mProgressText;

        /// <summary>
        /// Hint text about doing the opportunity.
        /// </summary>
        public string mHint;

        /// <summary>
        /// Deadline text for opportunity.
        /// </summary>
        public string mDeadline;

        /// <summary>
        /// Thumbnail shown for the opportunity.
        /// </summary>
        public ThumbnailKey mThumbnail;
        /// <summary>
        /// Text for the interaction tied to the opportunity.
        /// </summary>
        public string mInteractionText;
        /// <summary>
        /// Marks the opportunity as an adventure; a default struct leaves this false.
        /// </summary>
        public bool mIsAdventure;
    }

    #endregion
}
