/*
 * Holds the data for one exported bin entry, which is a household and its lot. Nearly all of it is
 * supplied through the constructor and read back through properties, and a few of those properties
 * can also be set. The export and modified times are stored as longs and turned into DateTime
 * values on every read. Lot type, both subtypes and the type filter are not constructor arguments,
 * so they must be assigned through their setters before IsDormitoryLot or IsPortLot mean anything.
 * CanMerge counts the members of this bin and of another bin with CountSimsAndPets, and then
 * checks the combined counts against the three member limits.
 */
using System;
using System.Collections.Generic;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.GameEntry
{
    /// <summary>
    /// Summary description for UIBinInfo.
    /// </summary>
    public class UIBinInfo
    {
        /*
        * Number of Sims in this file. 
        * According to the Spore cookbook, Sims 3 will let the max number of 
        * Sims in a house be 10, the max being 8. The total Sims per bin 
        * will be 10 - the number in the household (total on lot = 10)
        * We can split the 10 if we want to, but just assume that the number 
        * of Sims in a single save can be up to 10.
       */
        public const int kHouesholdMembersMax = 10;

        /* 
         * Save Game Data: Truck Info
         */
        private ulong mContentId;
        
        private ExportBinType mBinType;
        /// <summary>
        /// Kept in DateTime binary form and decoded by ExportDate with DateTime.FromBinary, so a
        /// value that FromBinary rejects makes that getter throw ArgumentException.
        /// </summary>
        private long mExportDate;
        private long mModifiedDate;
        private int mDownloadType;

        // Each save game has one household
        // Household Info
        private string mHouseholdName;
        private ulong mHouseholdId;
        private int mHouseholdFunds;
        /// <summary>
        /// Holds the caller's list itself rather than a copy, so later changes to that list change
        /// what CountSimsAndPets and CanMerge see.
        /// </summary>
        private List<UISimInfo> mHouseholdSims;
        private int mHouseholdDifficulty;
        private string mHouseholdBio;

        // Lot Info
        private ulong mLotId;
        private string mLotName;
        private string mLotNameKey;
        private string mLotAddress;
        private string mLotAddressKey;
        private string mLotDescription;
        private string mLotDescriptionKey;
        private int mLotWorth;
        /// <summary>
        /// Derived once in the constructor from the two side lengths; LotSizeX and LotSizeY have no
        /// setters, so the three values stay consistent.
        /// </summary>
        private float mLotSize;
        private float mLotSizeX;
        private float mLotSizeY;
        private bool mIsHouseboatLot;
        /// <summary>
        /// Set to 0 in the constructor and changed afterwards only through the LotTypeFilter
        /// setter.
        /// </summary>
        private uint mLotTypeFilter;
        /// <summary>
        /// The constructor does not set this or either subtype, so they keep the enum default until
        /// their setters are called.
        /// </summary>
        private LotType mLotType;
        private CommercialLotSubType mCommercialLotSubType;
        private ResidentialLotSubType mResidentialLotSubType;

        /// <summary>
        /// Copies each argument into its field. If householdSims is null, the object is still
        /// built, but CanMerge later throws NullReferenceException when it iterates the list.
        /// </summary>
        public UIBinInfo(ulong contentId, long exportDate, long modifiedDate, 
            ExportBinType binType, int downloadType,
            string householdName, ulong householdId, int householdFunds, List<UISimInfo> householdSims, int householdDifficulty, string householdBio,
            ulong lotId, string lotName, string lotNameKey, string lotAddress, string lotAddressKey, string lotDescription, string lotDescriptionKey,
            int lotWorth, float lotSizeX, float lotSizeY, bool isHouseboatLot)
        {
            this.mContentId = contentId;

            this.mExportDate = exportDate;
            this.mModifiedDate = modifiedDate;
            this.mBinType = binType;
            this.mDownloadType = downloadType;

            this.mHouseholdName = householdName;
            this.mHouseholdId = householdId;
            this.mHouseholdFunds = householdFunds;
            this.mHouseholdDifficulty = householdDifficulty;
            this.mHouseholdBio = householdBio;

            this.mLotId = lotId;
            this.mLotName = lotName;
            this.mLotNameKey = lotNameKey;
            this.mLotAddress = lotAddress;
            this.mLotAddressKey = lotAddressKey;
            this.mLotDescription = lotDescription;
            this.mLotDescriptionKey = lotDescriptionKey;
            this.mLotWorth = lotWorth;

            // Filters
            this.mLotTypeFilter = 0;

            // For example, a 30 by 40 lot stores 1200 here.
            this.mLotSize = lotSizeX * lotSizeY;
            this.mLotSizeX = lotSizeX;
            this.mLotSizeY = lotSizeY;
            this.mIsHouseboatLot = isHouseboatLot;

            this.mHouseholdSims = householdSims;
        }

        /// <summary>
        /// Returns only the content id, so two entries with the same id print the same way.
        /// </summary>
        public override string ToString()
        {
            // For debugging
            return this.mContentId.ToString();
        }


        public ulong ContentId
        {
            get { return this.mContentId; }
        }

        public DateTime ExportDate
        {
            // Decodes the stored value again on every read instead of caching a DateTime.
            get { return DateTime.FromBinary(this.mExportDate); }
        }

        public DateTime ModifiedDate
        {
            get { return DateTime.FromBinary(this.mModifiedDate); }
        }

        public ExportBinType BinType
        {
            get { return this.mBinType; }
        }

        public int DownloadType
        {
            get { return this.mDownloadType; }
        }

        public string HouseholdName
        {
            get { return this.mHouseholdName; }
            set { this.mHouseholdName = value; }
        }


        public ulong HouseholdId
        {
            get { return this.mHouseholdId; }
        }

        public int HouseholdFunds
        {
            get { return this.mHouseholdFunds; }
        }

        /// <summary>
        /// Returns the live list, so callers can add or remove members and change the counts
        /// CanMerge produces.
        /// </summary>
        public List<UISimInfo> HouseholdSims
        {
            get { return this.mHouseholdSims; }
        }

        public int HouseholdDifficulty
        {
            get { return this.mHouseholdDifficulty; }
        }

        public string HouseholdBio
        {
            get { return this.mHouseholdBio; }
            set { this.mHouseholdBio = value; }
        }

        public ulong LotId
        {
            get { return this.mLotId; }
            set { this.mLotId = value; }
        }

        public string LotName
        {
            get { return this.mLotName; }
            set { this.mLotName = value; }
        }

        public string LotNameKey
        {
            get { return this.mLotNameKey; }
        }

        public string LotAddress
        {
            get { return this.mLotAddress; }
        }

        public string LotAddressKey
        {
            get { return this.mLotAddressKey; }
        }

        public string LotDescription
        {
            get { return this.mLotDescription; }
            set { this.mLotDescription = value; }
        }

        public string LotDescriptionKey
        {
            get { return this.mLotDescriptionKey; }
        }

        public int LotWorth
        {
            get { return this.mLotWorth; }
        }

        /// <summary>
        /// Returns the area worked out in the constructor, not a value read from the lot.
        /// </summary>
        public float LotSize
        {
            get { return mLotSize; }
        }

        public float LotSizeX
        {
            get { return mLotSizeX; }
        }

        public float LotSizeY
        {
            get { return mLotSizeY; }
        }

        public bool IsHouseboatLot
        {
            get { return mIsHouseboatLot; }
        }

        public uint LotTypeFilter
        {
            get { return mLotTypeFilter; }
            set { mLotTypeFilter = value; }
        }

        public LotType LotType
        {
            get { return mLotType; }
            set { mLotType = value; }
        }

        public CommercialLotSubType CommercialLotSubType
        {
            get { return mCommercialLotSubType; }
            set { mCommercialLotSubType = value; }
        }

        public ResidentialLotSubType ResidentialLotSubType
        {
            get { return mResidentialLotSubType; }
            set { mResidentialLotSubType = value; }
        }

        public bool IsDormitoryLot
        {
            // True only for the three dorm subtypes; until CommercialLotSubType is set, the answer
            // depends on the enum default.
            get { return (CommercialLotSubType == CommercialLotSubType.kDormBasic || CommercialLotSubType == CommercialLotSubType.kDormSocial || CommercialLotSubType == CommercialLotSubType.kDormSports); }
        }

        public bool IsPortLot
        {
            // Like IsDormitoryLot, this reads the subtype as set through its setter, since the
            // constructor never assigns it.
            get { return CommercialLotSubType == CommercialLotSubType.kExportPort; }
        }

        /// <summary>
        /// Limits for each kind of member; CanMerge also checks the combined cap
        /// kHouesholdMembersMax, and because 8 plus 6 is more than 10 the combined cap can fail
        /// first.
        /// </summary>
        public const int kHouseholdMaxSimMembers = 8;
        public const int kHouseholdMaxPetMembers = 6;

        public uint mWinHandle;

        /// <summary>
        /// Example: this bin has 5 humans, one of them pregnant, which counts as 6 sims. The other
        /// bin has 2 humans and 3 pets. Totals are 8 sims and 3 pets, 11 in all, which is over 10,
        /// so the result is false.
        /// </summary>
        public bool CanMerge(UIBinInfo other)
        {
            int simCount;
            int petCount;
            int totalSims = 0;
            int totalPets = 0;
            CountSimsAndPets(out simCount, out petCount);
            totalSims += simCount;
            totalPets += petCount;
            // simCount and petCount are overwritten by this call, which is why the first bin's counts were
            // added to the running totals before it.
            other.CountSimsAndPets(out simCount, out petCount);
            totalSims += simCount;
            totalPets += petCount;
            // The combined cap is checked first. Example: 9 sims and 0 pets passes this check but
            // fails the next one, because 9 is more than 8.
            if ((totalSims + totalPets) > kHouesholdMembersMax)
            {
                return false;
            }
            // Each kind is checked against its own limit only after the combined total has been
            // found to fit.
            if ((totalSims > kHouseholdMaxSimMembers) || (totalPets > kHouseholdMaxPetMembers))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both outputs are reset to 0 first, so the counts never carry over from an earlier call.
        /// </summary>
        private void CountSimsAndPets(out int sims, out int pets)
        {
            sims = 0;
            pets = 0;
            foreach (UISimInfo simInfo in HouseholdSims)
            {
                // A member counts as a sim when its masked species is Human or its whole species
                // value is None; every other species counts as a pet.
                if ((simInfo.Species & CASAgeGenderFlags.SpeciesMask) == CASAgeGenderFlags.Human || simInfo.Species == CASAgeGenderFlags.None)
                {
                    sims++;
                    // A pregnant member adds one more to its own group, so it takes two slots in
                    // the limit checks.
                    if (simInfo.IsPregnant)
                    {
                        sims++;
                    }
                }
                else
                {
                    pets++;
                    // Pregnant pets are counted the same way, as two pet slots.
                    if (simInfo.IsPregnant)
                    {
                        pets++;
                    }
                }
            }
        }
    }
}
