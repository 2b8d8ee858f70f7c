/*
 * Drives one map tag window. It draws an IMapTag's icon, shade and status markers, pins itself to
 * the tag's object or world position, and supplies a tooltip that fits the tag type. Assigning
 * MapTag calls Update, which picks one of three background layouts by the number of extra rabbit
 * hole icons. Update then sets each child window from the tag, the per-type entries in
 * MapTagController.sSpreadsheetData, and the real estate and map tag models. Changing MapTag from
 * a tag to null hides the window and hooks OnFadeFinished, which detaches it the same way Update
 * attached it. The icon arrays are static and shared by every instance.
 */
using Sims3.SimIFace;
using Sims3.UI.GameEntry;
using System.Collections.Generic;

namespace Sims3.UI
{
    public class MapTagWin : Button, ITooltippable
    {
		/// <summary>
		/// Child window ids in the tag layout; Update looks children up by these same numeric
		/// values.
		/// </summary>
		private enum ControlID
		{
			BackgroundWindowSingle = 0x10,
			BackgroundWindowDouble = 32,
			BackgroundWindowTriple = 0x30,
			ThumbnailWindow = 2,
			ThumbnailWindow2 = 3,
			ThumbnailWindow3 = 4,
			StarBurstWindow = 0x40,
			ColorWindow = 0x41,
			PlumbobWindow = 0x42,
			OtherSimWindow = 0x43,
			OwnedPropertyWindow = 0x44,
			HotSpotGlowWindow = 0x45,
			FestivalBorder = 70,
			DiveSpotWindow = 71
		}

        /// <summary>
        /// Shared marker icons, loaded by the first constructor: index 0 marks sims from non-active
        /// households, index 1 marks sims at home on neighbor or celebrity lots.
        /// </summary>
        private static UIImage[] sOtherSimsIcons;
		/// <summary>
		/// Indexed by venue level plus one, so level -1 uses index 0 and level 2 uses index 3.
		/// </summary>
		private static UIImage[] sVenueLevelIcons;

        /// <summary>
        /// True when the last Update pinned the window to a world position, false when it pinned it
        /// to an object; OnFadeFinished uses this to pick the matching detach calls.
        /// </summary>
        private bool mbAttachedToPosition;
        private bool mbStickToScreenBounds;
        /// <summary>
        /// Whichever of the single, double or triple background variants Update last made visible.
        /// </summary>
        private WindowBase mBackgroundWin;
        internal StopWatch mHideStopwatch;
        internal static Layout sColorReferenceLayout = null;
        private IMapTag mMapTag;

		/// <summary>
		/// Loads the shared color layout on the first call only; later calls leave the loaded
		/// layout in place.
		/// </summary>
		public static void LoadMapTagLayout()
		{
			if (sColorReferenceLayout == null)
			{
				sColorReferenceLayout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("MapTagColors", 0));
			}
		}

		public MapTagWin(uint winHandle) : base(winHandle)
		{
            // The null checks make the image loads happen once for the whole class, not once per
            // tag window.
            if (sOtherSimsIcons == null)
            {
                sOtherSimsIcons = new UIImage[2];
                sOtherSimsIcons[0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("hud_icon_markergreen_r2", 0));
                sOtherSimsIcons[1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("hud_icon_markerpurple_r2", 0));
            }
			if (sVenueLevelIcons == null)
			{
				sVenueLevelIcons = new UIImage[4];
				sVenueLevelIcons[0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("hud_i_realestate_level0", 0));
				sVenueLevelIcons[1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("hud_i_realestate_level1", 0));
				sVenueLevelIcons[2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("hud_i_realestate_level2", 0));
				sVenueLevelIcons[3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("hud_i_realestate_level3", 0));
			}
		}

		public WindowBase BackgroundWin
		{
			get
			{
				return this.mBackgroundWin;
			}
		}

		public override void Init()
		{
			this.mHideStopwatch = StopWatch.Create(StopWatch.TickStyles.ProgramTime);
			this.mHideStopwatch.Reset();
		}

		void ITooltippable.NotifyTooltipHidden()
		{
		}

		/// <summary>
		/// Chooses a tooltip class from the tag type and fills it from the tag's fields. It returns
		/// null when nothing suits, for example a sim tag with empty hover text.
		/// </summary>
		Tooltip ITooltippable.CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			switch (this.mMapTag.TagType)
			{
			case MapTagType.FamilySim:
			case MapTagType.NPCSim:
			case MapTagType.SelectedSim:
			case MapTagType.Opportunity:
			case MapTagType.OpportunityDisabled:
			case MapTagType.SimOfInterest:
			case MapTagType.Adventure:
			case MapTagType.AdventureDisabled:
			{
				if (this.mMapTag.HoverText != string.Empty)
				{
					MapTagSimTooltip tooltip1 = new MapTagSimTooltip(this.mMapTag.HoverText);
					return tooltip1;
				}
				break;
			}
			case MapTagType.Car:
			{
				MapTagCarTooltip tooltip2 = new MapTagCarTooltip(this.mMapTag.LotName, this.mMapTag.SimsInside);
				return tooltip2;
			}
			case MapTagType.HomeLot:
			{
				MapTagLotTooltip tooltip3 = new MapTagLotTooltip(this.mMapTag.HouseholdName, this.mMapTag.LotName, this.mMapTag.LotAddress, this.mMapTag.SimsInside);
				return tooltip3;
			}
			case MapTagType.NeighborLot:
			case MapTagType.CelebrityLot:
			case MapTagType.DescendantFamily:
			{
				// Neighbor-style lots list both the sims inside and the sims living there,
				// skipping either list when null; 2 inside and 1 at home give 3 entries,
				// duplicates included.
				List<ObjectGuid> simsInside = new List<ObjectGuid>();
				if (this.mMapTag.SimsInside != null)
				{
					simsInside.AddRange(this.mMapTag.SimsInside);
				}
				if (this.mMapTag.SimsAtHomeOnLot != null)
				{
					simsInside.AddRange(this.mMapTag.SimsAtHomeOnLot);
				}

				MapTagLotTooltip tooltip4 = new MapTagLotTooltip(this.mMapTag.HouseholdName, this.mMapTag.LotName, this.mMapTag.LotAddress, simsInside);
				return tooltip4;
			}
			case MapTagType.Venue:
			{
			    bool allowDeveloperAccess3 = false;
				IPropertyData pdata2 = Responder.Instance.RealEstateModel.GetVenuePropertyData(this.mMapTag.LotId);
				if (pdata2 != null)
				{
					// A negative venue level turns on the developer-access flag; without property
					// data the flag stays false.
					allowDeveloperAccess3 = ((int)pdata2.VenueLevel < 0);
				}
				MapTagRabbitHoleTooltip tooltip5 = new MapTagRabbitHoleTooltip(this.mMapTag.LotName, this.mMapTag.LotAddress, this.mMapTag.Hours, this.mMapTag.SimsInside, allowDeveloperAccess3);
				return tooltip5;
			}
			case MapTagType.RabbitHole:
			{
				bool allowDeveloperAccess = false;
				IPropertyData pdata = Responder.Instance.RealEstateModel.GetRabbitholePropertyData(this.mMapTag.ObjectGuid);
				string hoursText = this.mMapTag.Hours;
				// Rabbit holes also need non-empty hours text before the level can turn the flag
				// on, and they are titled by hover text rather than lot name.
				if (pdata != null && !string.IsNullOrEmpty(hoursText))
				{
					allowDeveloperAccess = (int)pdata.VenueLevel < 0;
				}
				MapTagRabbitHoleTooltip tooltip6 = new MapTagRabbitHoleTooltip(this.mMapTag.HoverText, this.mMapTag.LotAddress, hoursText, this.mMapTag.SimsInside, allowDeveloperAccess);
				return tooltip6;
			}
			case MapTagType.Work:
			{
				// Work tags on a lot are titled with the lot name; without a lot id they fall back
				// to hover text.
				if (this.mMapTag.LotId != 0L)
				{
					MapTagRabbitHoleTooltip tooltip7 = new MapTagRabbitHoleTooltip(this.mMapTag.LotName, this.mMapTag.LotAddress, this.mMapTag.Hours, this.mMapTag.SimsInside, false);
					return tooltip7;
				}
				else
				{
					MapTagRabbitHoleTooltip tooltip71 = new MapTagRabbitHoleTooltip(this.mMapTag.HoverText, this.mMapTag.LotAddress, this.mMapTag.Hours, this.mMapTag.SimsInside, false);
					return tooltip71;
				}
			}
			case MapTagType.DivingLot:
			{
				MapTagRabbitHoleTooltip tooltip8 = new MapTagRabbitHoleTooltip(this.mMapTag.LotName, this.mMapTag.LotAddress, this.mMapTag.Hours, this.mMapTag.SimsInside, false);
				return tooltip8;
			}
			case MapTagType.NpcParty:
			case MapTagType.JuiceKeggerParty:
			case MapTagType.TailgatingParty:
			case MapTagType.BonfireParty:
			case MapTagType.VideoGameLanParty:
			case MapTagType.MasqueradeBall:
			case MapTagType.VictoryParty:
			case MapTagType.NPCJuiceKeggerParty:
			case MapTagType.NPCTailgatingParty:
			case MapTagType.NPCBonfireParty:
			case MapTagType.NPCVideoGameLanParty:
			case MapTagType.NPCMasqueradeBall:
			case MapTagType.NPCVictoryParty:
			{
				// Party tags read host, start time, clothing style and celebrity level through
				// INpcPartyMapTag.
				INpcPartyMapTag npcPartyMapTag = this.mMapTag as INpcPartyMapTag;
				NpcPartyTooltip tooltip12 = new NpcPartyTooltip(npcPartyMapTag.HostGuid, npcPartyMapTag.HostName, npcPartyMapTag.StartTime, npcPartyMapTag.ClothingStyle, npcPartyMapTag.CelebrityLevel);
				return tooltip12;
			}
			case MapTagType.ActiveHousehold:
			case MapTagType.SelectedEmptyLot:
			case MapTagType.SelectedEmptyHouse:
			case MapTagType.SelectedHousehold:
			case MapTagType.SelectedCommunity:
			case MapTagType.AvailableEmptyLot:
			case MapTagType.AvailableEmptyHouse:
			case MapTagType.AvailableHousehold:
			case MapTagType.UnavailableEmptyLot:
			case MapTagType.UnavailableEmptyHouse:
			case MapTagType.UnavailableHousehold:
			case MapTagType.CommunityLot:
			case MapTagType.EmptyCommunityLot:
			case MapTagType.BaseCamp:
			case MapTagType.OwnableLot:
			case MapTagType.OwnedLot:
			case MapTagType.SelectedBaseCamp:
			case MapTagType.SelectedOwnableLot:
			case MapTagType.SelectedOwnedLot:
			case MapTagType.UnavailableOwnableLot:
			case MapTagType.PortLot:
			case MapTagType.BaseCampFuture:
			case MapTagType.SelectedBaseCampFuture:
			{
				// Locked game entry lots only say they are locked. A tag that is not an
				// IGameEntryMaptag breaks out and yields null.
				IGameEntryMaptag maptag1 = this.mMapTag as IGameEntryMaptag;
				if (maptag1 != null)
				{
					if (maptag1.IsLocked)
					{
						SimpleTextTooltip tooltip9 = new SimpleTextTooltip(Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Maptag:Locked", new object[0]));
						return tooltip9;
					}
					else
					{
						MapTagGameEntryTooltip tooltip10 = new MapTagGameEntryTooltip(maptag1);
						return tooltip10;
					}
				}
				break;
			}
			case MapTagType.Dormitory:
			case MapTagType.SelectedDormitory:
			case MapTagType.Fraternity:
			case MapTagType.SelectedFraternity:
			case MapTagType.Sorority:
			case MapTagType.SelectedSorority:
			case MapTagType.Apartment:
			case MapTagType.SelectedApartment:
			{
				// Same as the game entry case, except that a tag which is not an IGameEntryMaptag
				// gets a plain lot tooltip instead of null.
				IGameEntryMaptag maptag2 = this.mMapTag as IGameEntryMaptag;
				if (maptag2 != null)
				{
					if (maptag2.IsLocked)
					{
						SimpleTextTooltip tooltip11 = new SimpleTextTooltip(Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Maptag:Locked", new object[0]));
						return tooltip11;
					}
					else
					{
						IGameEntryMaptag gmaptag = maptag2 as IGameEntryMaptag;
						return new MapTagGameEntryTooltip(gmaptag);
					}
				}
				else
				{
					MapTagLotTooltip tooltip14 = new MapTagLotTooltip(this.mMapTag.HouseholdName, this.mMapTag.LotName, this.mMapTag.LotAddress, this.mMapTag.SimsInside);
					return tooltip14;
				}
			}
			case MapTagType.Proprietor:
			{
				// Proprietor tags pass the household name as the title and the lot name in the
				// address slot, with developer access off.
				MapTagRabbitHoleTooltip tooltip15 = new MapTagRabbitHoleTooltip(this.mMapTag.HouseholdName, this.mMapTag.LotName, this.mMapTag.Hours, this.mMapTag.SimsInside, false);
				return tooltip15;
			}
			default:
			{
				if (this.mMapTag.HoverText != string.Empty)
				{
					SimpleTextTooltip tooltip16 = new SimpleTextTooltip(this.mMapTag.HoverText);
					return tooltip16;
				}
				break;
			}
			}
			return null;
		}

		/// <summary>
		/// Returns this window's instance id, so the tooltip is keyed to this tag window.
		/// </summary>
		ulong ITooltippable.ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
		{
			return this.InstanceID;
		}

		/// <summary>
		/// Rebuilds every visual part of the tag from the current IMapTag. It returns at once when
		/// there is no tag, and at the end it pins and shows the window.
		/// </summary>
		public void Update()
		{
			if (this.mMapTag == null)
			{
				return;
			}
            // Hides the previous background first so that only the variant chosen below ends up
            // visible.
            if (mBackgroundWin != null)
            {
                mBackgroundWin.Visible = false;
            }
            ResourceKey[] additionalIconKeys = null;
            MapTagType tagType = this.mMapTag.TagType;
            // Only rabbit holes can carry extra icons. The key count picks the background: null
            // gives the single (0x10), one key the double (0x20), two keys the triple (0x30).
            if (tagType == MapTagType.RabbitHole)
			{
                additionalIconKeys = Responder.Instance.MapTagsModel.GetAdditionalRabbitHoleIconKeys(this.mMapTag);
            }
            if (additionalIconKeys == null)
            {
                this.mBackgroundWin = this.GetChildByID(0x10, true);
            }
            else if (additionalIconKeys.Length == 1)
            {
                this.mBackgroundWin = this.GetChildByID(0x20, true);
            }
            else if (additionalIconKeys.Length == 2)
            {
                this.mBackgroundWin = this.GetChildByID(0x30, true);
            }
            this.mBackgroundWin.Visible = true;
			// The shade, star burst, festival border and icon windows live inside the chosen
			// background. The plumbob, sims marker, property, dive glow and lot-link glow windows
			// are looked up on the tag window itself.
			Window colorWin = this.mBackgroundWin.GetChildByID(0x41, true) as Window;
            WindowBase plumbobWin = this.GetChildByID(0x42, true);
            Window otherSimsWin = this.GetChildByID(0x43, true) as Window;
			Window propertyWin = this.GetChildByID(0x44, true) as Window;
            Window hotspotGlow = mBackgroundWin.GetChildByID(0x40, true) as Window;
            Window divingSpotGlow = GetChildByID(0x47, true) as Window;
            Window lotLinkGlow = GetChildByID(0x45, true) as Window;
            lotLinkGlow.Visible = this.mMapTag.ShowHotSpotGlow;
            Window festivalBorder = mBackgroundWin.GetChildByID(70u, true) as Window;
            divingSpotGlow.Visible = this.mMapTag.ShowDiveLotGlow;
            // The festival border is reset on each update; only the venue branch below can turn it
            // back on.
            festivalBorder.Visible = false;
            hotspotGlow.Visible = MapTagController.sSpreadsheetData[tagType].ShowStarBurstBackground;
            colorWin.ShadeColor = this.mMapTag.ShadeColor;

			IGameEntryMaptag gameTag = this.mMapTag as IGameEntryMaptag;

			// A locked game entry tag takes the UnavailableEmptyLot shade in place of its own.
			if (gameTag != null && gameTag.IsLocked)
			{
                colorWin.ShadeColor = new Color(MapTagController.sSpreadsheetData[MapTagType.UnavailableEmptyLot].ShadeColor);
            }

			// The plumbob can only appear on the selected sim's tag or while map view is on, and
			// then only if the tag asks for it.
			if (tagType == MapTagType.SelectedSim || CameraController.IsMapViewModeEnabled())
			{
                plumbobWin.Visible = this.mMapTag.ShouldShowActiveSimPlumbob;
			}
			else
			{
                plumbobWin.Visible = false;
			}

			// Non-active household sims take priority and use icon 0. Otherwise neighbor and
			// celebrity lots with at least one sim at home use icon 1, and every other case hides
			// the marker.
			if (this.mMapTag.ContainsNonActiveHouseholdSims)
			{
                (otherSimsWin.Drawable as ImageDrawable).Image = sOtherSimsIcons[0];
                otherSimsWin.Invalidate();
                otherSimsWin.Visible = true;
			}
			else if (tagType == MapTagType.NeighborLot || tagType == MapTagType.CelebrityLot)
			{
				List<ObjectGuid> simsHere = this.mMapTag.SimsAtHomeOnLot;
				if (simsHere != null && simsHere.Count > 0)
				{
					(otherSimsWin.Drawable as ImageDrawable).Image = sOtherSimsIcons[1];
					otherSimsWin.Invalidate();
					otherSimsWin.Visible = true;
				}
				else
				{
					otherSimsWin.Visible = false;
				}
			}
			else
			{
				otherSimsWin.Visible = false;
			}

            // Venues and rabbit holes with property data get a fixed shade that overrides the
            // earlier shade choices, including the locked shade, plus a level badge.
            IPropertyData pdata = null;
            if (tagType == MapTagType.Venue)
            {
                pdata = Responder.Instance.RealEstateModel.GetVenuePropertyData(this.mMapTag.LotId);
                festivalBorder.Visible = Responder.Instance.MapTagsModel.IsFestivalLot(this.mMapTag);
            }
            else if (tagType == MapTagType.RabbitHole)
            {
                pdata = Responder.Instance.RealEstateModel.GetRabbitholePropertyData(this.mMapTag.ObjectGuid);
            }

            if (pdata != null)
			{
				colorWin.ShadeColor = new Color(4279605397u);
				// VenueLevel -1 maps to icon 0 and 2 maps to icon 3. Any result outside 0 to 3,
				// such as level 3 giving 4, falls back to icon 0.
				int level = (int)pdata.VenueLevel + 1;
				if (level < 0 || level >= sVenueLevelIcons.Length)
				{
					level = 0;
				}
				(propertyWin.Drawable as ImageDrawable).Image = sVenueLevelIcons[level];
				propertyWin.Invalidate();
				propertyWin.Visible = true;
			}
			else
			{
				propertyWin.Visible = false;
			}

            Window iconWin = this.mBackgroundWin.GetChildByID(0x2, true) as Window;
            ImageDrawable iconWinDrawable = iconWin.Drawable as ImageDrawable;
            // The icon source is tried in order: the venue icon for venues and for home lots that
            // are base camps, future base camps or dorms; the rabbit hole icons; the per-type
            // spreadsheet icon; the tag's own icon override; and last, the object's thumbnail.
            if (tagType == MapTagType.Venue || tagType == MapTagType.HomeLot && (Responder.Instance.MapTagsModel.IsBaseCamp(this.mMapTag) || Responder.Instance.MapTagsModel.IsDormitory(this.mMapTag) || Responder.Instance.MapTagsModel.IsBaseCampFuture(this.mMapTag)))
            {
                iconWinDrawable.Image = UIManager.LoadUIImage(Responder.Instance.MapTagsModel.GetVenueIconKey(this.mMapTag));
                iconWinDrawable.DrawMask = null;
                iconWin.Invalidate();
            }
            else if (tagType == MapTagType.RabbitHole)
            {
                iconWinDrawable.Image = UIManager.LoadUIImage(Responder.Instance.MapTagsModel.GetRabbitHoleIconKey(this.mMapTag));
                iconWinDrawable.DrawMask = null;
				iconWin.Invalidate();
                if (additionalIconKeys != null)
                {
                    uint counter = 0;
                    foreach (var ii in additionalIconKeys)
                    {
                        // Extra rabbit hole icons fill the children after the main icon, so two
                        // keys go to children 3 and 4.
                        iconWin = mBackgroundWin.GetChildByID((uint)0x3 + counter, true) as Window;
                        iconWinDrawable = iconWin.Drawable as ImageDrawable;
                        iconWinDrawable.Image = UIManager.LoadUIImage(additionalIconKeys[counter]);
                        iconWinDrawable.DrawMask = null;
                        iconWin.Invalidate();
                        counter++;
                    }
                }
            }
            else if (MapTagController.sSpreadsheetData[tagType].Icon != null)
            {
                iconWinDrawable.Image = MapTagController.sSpreadsheetData[tagType].Icon;
                iconWinDrawable.DrawMask = null;
                iconWin.Invalidate();
            }
            else if (this.mMapTag is IIconOverrideMapTag && (this.mMapTag as IIconOverrideMapTag).IconKey != ResourceKey.kInvalidResourceKey)
            {
                iconWinDrawable.Image = UIManager.LoadUIImage((this.mMapTag as IIconOverrideMapTag).IconKey);
                iconWinDrawable.DrawMask = null;
                iconWin.Invalidate();
            }
            else
            {
                ThumbnailKey thumbnailKey = Responder.Instance.HudModel.GetThumbnailForGameObject(this.mMapTag.ObjectGuid, ThumbnailSize.ExtraSmall, 0);
                iconWinDrawable.Image = UIUtils.GetUIImageFromThumbnailKey(thumbnailKey);
                // The hit mask applies only when the thumbnail key yields a real thumb image;
                // other image types draw unmasked.
                if (UIUtils.GetImageTypeFromThumbnailKey(thumbnailKey) == UIUtils.ImageType.Thumb)
                {
                    iconWinDrawable.DrawMask = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("hud_icon_maptaghitmask_r2", 0));
                }
                else
                {
                    iconWinDrawable.DrawMask = null;
                }
                iconWin.Invalidate();
            }

			Vector3 maptagPos = MapTagController.GetMaptagPos(this.mMapTag);
            ObjectGuid maptagWidgetGuid = this.mMapTag.ObjectGuid;
            ulong maptagLotId = this.mMapTag.LotId;
            ObjectGuid attachedObj = ObjectGuid.InvalidObjectGuid;
            ObjectGuid houseBoatLot = ObjectGuid.InvalidObjectGuid;
            // A tag with an object and no lot follows that object. A lot tag whose lot is a
            // houseboat follows the boat. Every other tag is pinned to its world position.
            if (maptagWidgetGuid != ObjectGuid.InvalidObjectGuid && maptagLotId == 0)
            {
                attachedObj = maptagWidgetGuid; // this is a maptag icon for a game object
            }
            else if (maptagLotId != 0 && Responder.Instance.CameraModel.IsMaptagObjectHouseboatLot(maptagWidgetGuid, maptagLotId, out houseBoatLot))
            {
                attachedObj = houseBoatLot; // this maptag is on a houseboat whose lot position needs updating
            }

            if (attachedObj.IsValid)
            {
                Vector3 houseboatPos = Responder.Instance.CameraModel.GetObjectWorldPosition(attachedObj);
                // When the followed object has no valid position, the tag is dropped and the
                // window is neither pinned nor shown.
                if (houseboatPos == Vector3.Invalid)
                {
                    this.mMapTag = null;
                    return;
                }
                // The offset keeps the tag at its own position relative to the moving object. Each
                // attach is made as a pair of calls that differ only in the sixth argument,
                // mirrored by the paired detach calls in OnFadeFinished.
                UIManager.WinAttachToObj(this, attachedObj, maptagPos - houseboatPos, Vector2.Zero, true, false, mbStickToScreenBounds);
                UIManager.WinAttachToObj(this, attachedObj, maptagPos - houseboatPos, Vector2.Zero, true, true, mbStickToScreenBounds);
                mbAttachedToPosition = false;
            }
            else
            {
                UIManager.WinAttachToWorldPosition(this, maptagPos, Vector2.Zero, true, false, mbStickToScreenBounds);
                UIManager.WinAttachToWorldPosition(this, maptagPos, Vector2.Zero, true, true, mbStickToScreenBounds);
                mbAttachedToPosition = true;
            }
            Visible = true;
        }

        /// <summary>
        /// Runs once per hide because it unsubscribes itself first. It detaches only if the tag is
        /// still null and the window is still hidden, so a tag assigned during the fade keeps its
        /// attachment.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs eventArgs)
		{
			this.FadeTransitionFinished -= new UIEventHandler<UIHandledEventArgs>(this.OnFadeFinished);
			if (this.mMapTag == null && !this.Visible)
			{
                if (mbAttachedToPosition)
                {
                    UIManager.WinDetachFromWorldPosition(this, true, true);
                    UIManager.WinDetachFromWorldPosition(this, false, true);
                }
                else
                {
                    UIManager.WinDetachFromObj(this, true, true);
                    UIManager.WinDetachFromObj(this, false, true);
                }
			}
		}

        /// <summary>
        /// Read by the next Update's attach calls; changing it has no effect on an already pinned
        /// window until Update runs again.
        /// </summary>
        public bool StickToScreenBounds
        {
            get { return mbStickToScreenBounds; }
            set { mbStickToScreenBounds = value; }
        }

		public IMapTag MapTag
		{
			get
			{
				return this.mMapTag;
			}
			set
			{
				// Only a change from a tag to null hides the window and hooks the fade handler, so
				// assigning null twice subscribes once. Update always follows, and it returns at
				// once when the new value is null.
				if (value == null && this.mMapTag != value)
				{
					this.Visible = false;
					this.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(this.OnFadeFinished);
				}
				this.mMapTag = value;
                this.Update();
            }
        }
    }
}
