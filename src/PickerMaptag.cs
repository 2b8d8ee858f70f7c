/*
 * Adapts one IMapTagPickerInfo into a map tag that satisfies both IMapTag and IGameEntryMaptag, so
 * a picker entry can be drawn and clicked like other map tags. Most members forward straight to
 * the wrapped info object. The rest return fixed values describing an active, unlocked tag with no
 * sims, glows or household shown. The shade color is looked up in MapTagController's spreadsheet
 * table, keyed by tag type. A left click passes the wrapped info back to the callback supplied at
 * construction.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.GameEntry;

namespace Sims3.UI
{
    /// <summary>
    /// A Maptag wrapper for IMapTagPickerInfo
    /// </summary>
    public class PickerMaptag : IMapTag, IGameEntryMaptag
    {
        /// <summary>
        /// Receives the wrapped info object, not this tag, when the tag is left-clicked.
        /// </summary>
        public delegate void TagSelectedCallback(IMapTagPickerInfo tagInfo);

        #region Private Fields
        /// <summary>
        /// Set once by the constructor and read by nearly every member, so it must be non-null for
        /// the forwarding getters to work.
        /// </summary>
        IMapTagPickerInfo mTagInfo;
        TagSelectedCallback mTagSelectedCallback;
        #endregion

        #region IMapTag members
        public MapTagType TagType
        {
            get { return mTagInfo.TagType; }
        }

        public Color ShadeColor
        {
            get
            {
                // Falls back to 0 when the tag type has no spreadsheet row, so an unknown type
                // still yields a Color built from 0 rather than failing the lookup.
                uint shadeColor = 0;
                MapTagController.MapTagData data;
                if (MapTagController.sSpreadsheetData.TryGetValue(TagType, out data))
                    shadeColor = data.ShadeColor;
                return new Color(shadeColor);
            }
        }
        
        public bool IsActive
        {
            get { return true; }
        }

        public MapTagFilterType FilterType
        {
            get { return MapTagFilterType.All; }
        }

        public ObjectGuid ObjectGuid
        {
            get { return mTagInfo.ObjectGuid; }
        }

        public ulong LotId
        {
            get { return mTagInfo.LotId; }
        }
        
        public bool UsesCustomPosition
        {
            get { return false; }
        }

        public Vector3 Position
        {
            get { return mTagInfo.Position; }
        }

        public string HoverText
        {
            get { return mTagInfo.HoverText; }
        }

        public float RelationshipLevel
        {
            get { return mTagInfo.RelationshipLevel; }
        }

        public bool AlwaysShow
        {
            get { return mTagInfo.AlwaysShow; }
        }

        public bool IsSimInContainer
        {
            // Answers the container question with the info's home-lot flag, so a sim on its home
            // lot is reported as in the container.
            get { return mTagInfo.IsSimOnHomeLot; }
        }

        public bool IsSimInRabbithole
        {
            get { return false; }
        }

        public List<ObjectGuid> SimsAtHomeOnLot
        {
            get { return null; }
        }

        public void ClickedOn(UIMouseEventArgs eventArgs)
        {
            // Only left clicks act. Target is the wrapped info, so the callback fires only when an
            // info object was supplied. Other buttons are ignored, as are the focus changes below.
            if (Target != null && eventArgs.MouseKey == MouseKeys.kMouseLeft)
                mTagSelectedCallback(mTagInfo);
        }

        public void MouseFocusChanged(bool hasFocus)
        {
        }

        public string HouseholdName
        {
            get { return mTagInfo.HouseholdName; }
        }

        public string LotName
        {
            get { return mTagInfo.LotName; }
        }

        public string LotAddress
        {
            get { return mTagInfo.LotAddress; }
        }

        public string Hours
        {
            get { return mTagInfo.Hours; }
        }

        public bool ShouldShowActiveSimPlumbob
        {
            get { return false; }
        }

        public bool ContainsNonActiveHouseholdSims
        {
            get { return false; }
        }

        public List<ObjectGuid> SimsInside
        {
            get { return null; }
        }

        public bool ShowHotSpotGlow
        {
            get { return false; }
        }

        public bool ShowDiveLotGlow
        {
            get { return false; }
        }

        public bool ShowFurnishedCost
        {
            get { return true; }
        }

        public bool ShowUnfurnishedCost
        {
            get { return false; }
        }
        
        public bool CanAffordFurnished
        {
            get { return true; }
        }

        public int HouseholdWealth
        {
            get { return 0; }
        }

        /// <summary>
        /// The furnished cost is the only cost shown and comes from the info's Cost. The
        /// unfurnished cost and household wealth stay 0, and CanAffordFurnished always reports
        /// true.
        /// </summary>
        public int FurnishedCost
        {
            get { return mTagInfo.Cost; }
        }

        public int UnfurnishedCost
        {
            get { return 0; }
        }

        public bool ShowHousehold
        {
            get { return false; }
        }

        public bool IsLocked
        {
            get { return false; }
        }

        public bool CanCurrentBinSelectionMoveIn()
        {
            return true;
        }

        public bool IsDormLot
        {
            get { return false; }
        }

        public bool IsApartmentLot
        {
            get { return false; }
        }

        public bool IsPortLot
        {
            get { return false; }
        }

        #endregion
        
        #region IGameEntryMaptag
        /// <summary>
        /// Exposes the wrapped info itself, which lets ClickedOn and game-entry code reach the
        /// original picker data.
        /// </summary>
        public IMapTagPickerInfo Target
        {
            get { return mTagInfo; }
        }

        public ThumbnailKey Thumbnail
        {
            get { return mTagInfo.Thumbnail; }
        }

        public string Description
        {
            get { return mTagInfo.Description; }
        }
        #endregion
        
        /// <summary>
        /// Neither argument is checked. Both are stored as given and used later by the getters and
        /// ClickedOn.
        /// </summary>
        public PickerMaptag(IMapTagPickerInfo tagInfo, TagSelectedCallback tagSelectedCallback)
        {
            mTagInfo = tagInfo;
            mTagSelectedCallback = tagSelectedCallback;
        }
    }
}
