/*
 * Two sortable metadata holders for the game entry screens: one for saved games and one for world
 * files. Save entries sort by save file name using EAText.Comparer. World entries sort by world
 * file name, except that an entry flagged PreferredFsi is placed first. A world's flags are
 * private, so they are set through AddFlag and read through HasFlag.
 */
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.UI.GameEntry
{
    public class SaveGameMetadata : System.IComparable
    {
        #region Constructors
        public SaveGameMetadata() { }
        #endregion

        #region Fields
        public string mSaveFile, mCaption, mHouseholdName, mHouseholdBio;
        public string mDateStamp, mTimeStamp, mWorldFile;
        public string mCodeVersion, mContentVersion, mEPContentVersion, mGameVersion;
        public UIImage mHouseholdThumbnail;
        public UIImage mLotThumbnail;
        public ulong mTime;
        /// <summary>
        /// Holds the bits of SaveGameErrorFlags combined with OR, so zero means SaveGameOK and one
        /// save can carry several errors at once.
        /// </summary>
        public uint mErrorFlags;
        public enum SaveGameErrorFlags : uint
        {
            SaveGameOK = 0x00000000,
            SaveGameIncompatibleVersion = 0x00000001,
            SaveGameInvalidSave = 0x00000002,
            SaveGameCorruptedByEP1Save = 0x00000004
        }
        public WorldType mWorldType = WorldType.Undefined;
        public string mHomeworldFile;
        #endregion

        #region IComparable Members

        public int CompareTo(object other)
        {
            // The argument must be a SaveGameMetadata, because the cast is not checked first.
            return EAText.Comparer.Compare(this.mSaveFile, ((SaveGameMetadata)other).mSaveFile);
        }

        #endregion
    }

    public class WorldFileMetadata : System.IComparable
    {
        #region Constructors
        /// <summary>
        /// A new world starts with no flags, price or URL, so IsMainMenuSet stays false until
        /// mMainMenuSetURL is given text.
        /// </summary>
        public WorldFileMetadata() { mFlags = WorldFileMetadataFlags.None; StorePrice = null; mMainMenuSetURL = null; }
        #endregion

        #region Fields
        public string mWorldFile;
        public string mMainMenuSetURL;
        public string mCaption;
        public string mDescription;
        public UIImage mWorldThumb;
        public uint mLotCount;
        public WorldType mWorldType = WorldType.Undefined;
        WorldFileMetadataFlags mFlags;
        public string StorePrice;
        #endregion

        #region IComparable Members

        public int CompareTo(object other)
        {
            WorldFileMetadata other_world = other as WorldFileMetadata;

            // This entry's PreferredFsi flag is checked before the other's, so a preferred entry
            // always reports itself smaller.
            if (this.HasFlag(WorldFileMetadataFlags.PreferredFsi))
            {
                return -1; // smaller
            }
            else if (other_world.HasFlag(WorldFileMetadataFlags.PreferredFsi))
            {
                return 1; // larger
            }

            return EAText.Comparer.Compare(this.mWorldFile, other_world.mWorldFile);
        }

        #endregion

        internal void AddFlag(WorldFileMetadataFlags flag)
        {
            mFlags |= flag;
        }

        internal bool HasFlag(WorldFileMetadataFlags flag)
        {
            // For a combined flag, every one of its bits must be set to give true.
            return ((mFlags & flag) == flag);
        }

        internal bool IsMainMenuSet()
        {
            return !string.IsNullOrEmpty(mMainMenuSetURL);
        }
    }
}
