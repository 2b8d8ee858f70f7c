/*
 * A family-tree button that shows one sim's portrait and, on hover, a tooltip of what is known
 * about that sim as seen from FamilyTreeDialog.CurrentSim. Assigning SimDescription redraws the
 * portrait in child window 1, choosing a living or deceased thumbnail key. Toggling SelectedThumb
 * also toggles base.Selected and resizes the button between the 56x56 and 65x65 areas while
 * keeping its centre fixed. Child window 2 is an ellipsis whose visibility ShowMoreInfo controls,
 * and hovering over it stops a tooltip key from being returned.
 */
namespace Sims3.UI
{
    using Sims3.SimIFace;
    using Sims3.UI.CAS;
    using Sims3.UI.Hud;
    using System.Collections.Generic;

    public class FamilyTreeThumb : Button, ITooltippable
    {
        /// <summary>
        /// Size an unselected thumb is given by the SelectedThumb setter; kSelectedArea is the size
        /// applied when selected.
        /// </summary>
        internal static readonly Vector2 kRegularArea = new Vector2(56f, 56f);
        internal static readonly Vector2 kSelectedArea = new Vector2(65f, 65f);
        /// <summary>
        /// Kept in step with base.Selected, and also decides which kind of tooltip CreateTooltip
        /// builds.
        /// </summary>
        private bool mbSelectedThumb;
        private IMiniSimDescription mSimDesc;

        public FamilyTreeThumb(uint winHandle) : base(winHandle)
        {
        }

        /// <summary>
        /// An unselected thumb shows CurrentSim's relationship string to this sim and CurrentSim's
        /// known info about it. A selected thumb passes no relationship line and shows CurrentSim's
        /// known info about itself. In both cases the name and home world come from this thumb's
        /// SimDescription.
        /// </summary>
        Tooltip ITooltippable.CreateTooltip(Vector2 mousePosition, Sims3.UI.WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            IHudModel hudModel = Responder.Instance.HudModel;
            if (!this.mbSelectedThumb)
            {
                return new KnownInfoTooltip(this.SimDescription.FullName, hudModel.GetLTRRelationshipString(FamilyTreeDialog.CurrentSim, this.SimDescription), this.SimDescription.HomeWorld, hudModel.GetKnownInfo(FamilyTreeDialog.CurrentSim, this.SimDescription));
            }
            List<KnownInfo> knownInfoAboutSelf = hudModel.GetKnownInfoAboutSelf(FamilyTreeDialog.CurrentSim);
            return new KnownInfoTooltip(this.SimDescription.FullName, null, this.SimDescription.HomeWorld, knownInfoAboutSelf);
        }

        /// <summary>
        /// Returns the sim's description id as the tooltip key when the mouse is over anything
        /// except the ellipsis child, and 0 when it is over the ellipsis.
        /// </summary>
        ulong ITooltippable.ShouldShowTooltip(Vector2 mousePosition, Sims3.UI.WindowBase mousedOverWindow)
        {
            if (mousedOverWindow.ID != this.EllipsisWin.ID)
            {
                return this.SimDescription.SimDescriptionId;
            }
            return 0L;
        }

        public override void Init()
        {
        }

        /// <summary>
        /// Does nothing if child 1 has no ImageDrawable. The invalid-key default is always
        /// replaced, because IsAlive picks either the living or the deceased large thumbnail.
        /// </summary>
        public void UpdateThumb()
        {
            ImageDrawable drawable = this.ThumbWin.Drawable as ImageDrawable;
            if (drawable != null)
            {
                ThumbnailKey invalidThumbnailKey = ThumbnailKey.kInvalidThumbnailKey;
                if (this.mSimDesc.CASGenealogy.IsAlive())
                {
                    invalidThumbnailKey = this.mSimDesc.GetThumbnailKey(ThumbnailSize.Large, 0);
                }
                else
                {
                    invalidThumbnailKey = this.mSimDesc.GetDeceasedThumbnailKey(ThumbnailSize.Large, 0);
                }
                drawable.Image = UIManager.GetThumbnailImage(invalidThumbnailKey);
                // Invalidate makes the window redraw with the new image.
                this.ThumbWin.Invalidate();
            }
        }

        private Window ThumbWin
        {
            get
            {
                return (base.GetChildByID(1, false) as Window);
            }
        }

        private Window EllipsisWin
        {
            get
            {
                return (base.GetChildByID(2, false) as Window);
            }
        }

        public IMiniSimDescription SimDescription
        {
            get
            {
                return this.mSimDesc;
            }
            set
            {
                this.mSimDesc = value;
                // Setting the sim redraws the portrait at once, so the child windows must already
                // exist when this is assigned.
                this.UpdateThumb();
            }
        }

        public bool SelectedThumb
        {
            get
            {
                return this.mbSelectedThumb;
            }
            set
            {
                // Returning early on an unchanged value stops repeated sets from re-applying the
                // resize.
                if (this.mbSelectedThumb != value)
                {
                    this.mbSelectedThumb = value;
                    base.Selected = value;
                    if (this.mbSelectedThumb)
                    {
                        // Re-centring works whichever corner the Width/Height setters keep. The
                        // centre drift after the resize is measured and then subtracted from both
                        // corners. For example, a 56 square centred on (128,128) whose centre
                        // moves to (132.5,132.5) after growing to 65 is shifted back by (4.5,4.5).
                        Rect area = base.Area;
                        Rect rect2 = base.Area;
                        Vector2 center = rect2.Center();
                        area.Width = kSelectedArea.x;
                        area.Height = kSelectedArea.y;
                        Vector2 vector2 = area.Center();
                        area.TopLeft -= vector2 - center;
                        area.BottomRight -= vector2 - center;
                        base.Area = area;
                    }
                    else
                    {
                        // This is the same re-centring as above, shrinking back to kRegularArea
                        // around the centre as it was before the change.
                        Rect rect3 = base.Area;
                        Vector2 vector3 = base.Area.Center();
                        rect3.Width = kRegularArea.x;
                        rect3.Height = kRegularArea.y;
                        Vector2 vector4 = rect3.Center();
                        rect3.TopLeft -= vector4 - vector3;
                        rect3.BottomRight -= vector4 - vector3;
                        base.Area = rect3;
                    }
                }
            }
        }

        public bool ShowMoreInfo
        {
            get
            {
                return this.EllipsisWin.Visible;
            }
            set
            {
                this.EllipsisWin.Visible = value;
            }
        }
    }
}
