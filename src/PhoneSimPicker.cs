/*
 * Converts a list of SimPickerInfo entries into ObjectPicker tabs and rows, shows them in
 * ObjectPickerDialog and returns the SimDescription objects behind the picked rows. The shorter
 * Show overloads default to one selectable row, a position of (-1, -1) and non-foreign mode. The
 * full overload builds the column headers, with a third location column only in foreign mode,
 * calls MassageData and maps each picked row back to its Item. MassageData must add columns in the
 * same order and number as those headers. CreateForeignSimPickerInfo builds one entry for a sim
 * described by mini descriptions.
 */
using System.Collections.Generic;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
namespace Sims3.UI
{
    public class PhoneSimPicker
    {
        /// <summary>
        /// SimDescription becomes the row's Item, which Show returns; PreSelected rows are handed
        /// to the dialog as the initial selection.
        /// </summary>
        public struct SimPickerInfo
        {
            public string FirstName;
            public string LastName;

            public string RelationshipText;
            public float RelationShip;
            public ThumbnailKey Thumbnail;
            public bool CoWorker;
            public bool Friend;
            public object SimDescription;

            public LongTermRelationshipTypes LtrType;
            public bool IsPetToPetRel;

            public string RelationshipWithFirstName;
            public WorldName HomeWorld;

            public bool PreSelected;
        }
        public static List<object> Show(bool modal, ModalDialog.PauseMode pauseType, List<SimPickerInfo> sims, string title, string buttonTrue, string buttonFalse) 
        {
            return Show(modal, pauseType, sims, title, buttonTrue, buttonFalse, 1, new Vector2(-1f, -1f), false);
        }
        public static List<object> Show(bool modal, ModalDialog.PauseMode pauseType, List<SimPickerInfo> sims, string title, string buttonTrue, string buttonFalse, int numSelectableRows) 
        {
            return Show(modal, pauseType, sims, title, buttonTrue, buttonFalse, numSelectableRows, new Vector2(-1f, -1f), false);
        }

        public static List<object> Show(bool modal, ModalDialog.PauseMode pauseType, List<SimPickerInfo> sims, string title, string buttonTrue, string buttonFalse, int numSelectableRows, bool bSelectingForeignSims)
        {
            return Show(modal, pauseType, sims, title, buttonTrue, buttonFalse, numSelectableRows, new Vector2(-1f, -1f), bSelectingForeignSims);
        }

        /// <summary>
        /// Every sim goes into the All tab. In foreign mode it also goes into one of three world
        /// tabs or the Home tab; otherwise it goes into Coworkers or Friends, with Coworkers
        /// winning when both apply and neither tab used when neither applies. Example: three sims,
        /// two coworkers and none flagged only as a friend, give All with 3 rows, Coworkers with 2
        /// rows and no Friends tab.
        /// </summary>
        public static List<ObjectPicker.TabInfo> MassageData(List<SimPickerInfo> sims, bool bSelectingForeignSims, out List<ObjectPicker.RowInfo> preSelectedRows)
        {
            preSelectedRows = new List<ObjectPicker.RowInfo>();
            List<ObjectPicker.TabInfo> tabs = new List<ObjectPicker.TabInfo>();

            ObjectPicker.TabInfo item = new ObjectPicker.TabInfo("shop_all_r2", Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/ObjectPicker:All", new object[0]), new List<ObjectPicker.RowInfo>());

            ObjectPicker.TabInfo simGenericLocation = null;
            ObjectPicker.TabInfo tabInfo2 = null;
            ObjectPicker.TabInfo tabInfo3 = null;
            ObjectPicker.TabInfo tabInfo4 = null;

            ObjectPicker.TabInfo tabInfo5 = null;
            ObjectPicker.TabInfo tabInfo6 = null;

            // Tabs for the other mode stay null, and the null checks at the end skip them.
            if (bSelectingForeignSims)
            {
                simGenericLocation = new ObjectPicker.TabInfo(Responder.Instance.HudModel.SmallLocationIconName((WorldName)140106572), Responder.Instance.HudModel.LocationName((WorldName)140106572), new List<ObjectPicker.RowInfo>());
                tabInfo2 = new ObjectPicker.TabInfo(Responder.Instance.HudModel.SmallLocationIconName((WorldName)140106568), Responder.Instance.HudModel.LocationName((WorldName)140106568), new List<ObjectPicker.RowInfo>());
                tabInfo3 = new ObjectPicker.TabInfo(Responder.Instance.HudModel.SmallLocationIconName((WorldName)140106576), Responder.Instance.HudModel.LocationName((WorldName)140106576), new List<ObjectPicker.RowInfo>());
                tabInfo4 = new ObjectPicker.TabInfo("glb_i_home_small", Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global/WorldName:Home", new object[0]), new List<ObjectPicker.RowInfo>());
            }
            else
            {
                // when NOT selecting foreign sims, add the coworkers and friends tab
                tabInfo5 = new ObjectPicker.TabInfo("glb_i_relationship_work_r2", Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/ObjectPicker:Coworkers", new object[0]), new List<ObjectPicker.RowInfo>());
                tabInfo6 = new ObjectPicker.TabInfo("glb_i_friends_r2", Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/ObjectPicker:Friends", new object[0]), new List<ObjectPicker.RowInfo>());
            }



            foreach (SimPickerInfo simPickerInfo in sims)
            {
                ObjectPicker.RowInfo rowInfo = new ObjectPicker.RowInfo(simPickerInfo.SimDescription, new List<ObjectPicker.ColumnInfo>());
                // The same RowInfo instance goes into the preselected list and into the tabs, so
                // the preselection refers to the rows that are shown.
                if (simPickerInfo.PreSelected)
                {
                    preSelectedRows.Add(rowInfo);
                }

                string name = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/ObjectPicker:FirstLastName", new object[]
				{
					simPickerInfo.FirstName,
					simPickerInfo.LastName
				});

                // Column order here must match the header order built in Show: name, relationship,
                // then location in foreign mode.
                rowInfo.ColumnInfo.Add(new ObjectPicker.ThumbAndTextColumn(simPickerInfo.Thumbnail, name));
                rowInfo.ColumnInfo.Add(new ObjectPicker.RelationshipColumn(simPickerInfo.RelationShip, simPickerInfo.RelationshipText, simPickerInfo.LtrType, simPickerInfo.IsPetToPetRel));
                if (bSelectingForeignSims)
                {
                    ObjectPicker.ImageColumn imageColumn = new ObjectPicker.ImageColumn(Responder.Instance.HudModel.SmallLocationIconName(simPickerInfo.HomeWorld));
                    // mOverrideSort with SortValue gives the location column the numeric HomeWorld
                    // value to sort on.
                    imageColumn.mOverrideSort = true;
                    imageColumn.SortValue = (int)simPickerInfo.HomeWorld;
                    imageColumn.ImageTintColor = new Color(4282084297u);
                    imageColumn.TooltipText = Responder.Instance.HudModel.LocationName(simPickerInfo.HomeWorld);
                    rowInfo.ColumnInfo.Add(imageColumn);

                    switch (simPickerInfo.HomeWorld)
                    {
                        case (WorldName)140106572:
                            simGenericLocation.RowInfo.Add(rowInfo);
                            break;
                        case (WorldName)140106568:
                            tabInfo2.RowInfo.Add(rowInfo);
                            break;
                        case (WorldName)140106576:
                            tabInfo3.RowInfo.Add(rowInfo);
                            break;
                        // Any other world is filed under Home, and its icon and tooltip replace
                        // the ones set above.
                        default:
                            imageColumn.ImageName = "glb_i_home_small";
                            imageColumn.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global/WorldName:Home", new object[0]);
                            tabInfo4.RowInfo.Add(rowInfo);
                            break;
                    }
                }
                else
                {
                    if (simPickerInfo.CoWorker)
                    {
                        tabInfo5.RowInfo.Add(rowInfo);
                    }
                    else if (simPickerInfo.Friend)
                    {
                        tabInfo6.RowInfo.Add(rowInfo);
                    }
                }
                item.RowInfo.Add(rowInfo);
            }
            // All is always the first tab, even when sims is empty; the other tabs follow in a
            // fixed order and appear only when they have rows.
            tabs.Add(item);

            if (tabInfo5 != null && tabInfo5.RowInfo.Count > 0)
            {
                tabs.Add(tabInfo5);
            }

            if (tabInfo6 != null && tabInfo6.RowInfo.Count > 0)
            {
                tabs.Add(tabInfo6);
            }

            if (simGenericLocation != null && simGenericLocation.RowInfo.Count > 0)
            {
                tabs.Add(simGenericLocation);
            }

            if (tabInfo2 != null && tabInfo2.RowInfo.Count > 0)
            {
                tabs.Add(tabInfo2);
            }

            if (tabInfo3 != null && tabInfo3.RowInfo.Count > 0)
            {
                tabs.Add(tabInfo3);
            }

            if (tabInfo4 != null && tabInfo4.RowInfo.Count > 0)
            {
                tabs.Add(tabInfo4);
            }

            return tabs;
        }

        /// <summary>
        /// Returns null when ObjectPickerDialog returns null; otherwise it returns the picked rows'
        /// Items in the order the dialog gives them.
        /// </summary>
        public static List<object> Show(bool modal, ModalDialog.PauseMode pauseType, List<SimPickerInfo> sims, string title, string buttonTrue, string buttonFalse, int numSelectableRows, Vector2 position, bool bSelectingForeignSims)
        {
            List<ObjectPicker.HeaderInfo> list = new List<ObjectPicker.HeaderInfo>();
            // Header widths 230, 40 and 40 apply to the name, relationship and location columns.
            list.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:Sim", "Ui/Tooltip/ObjectPicker:FirstName", 230));
            list.Add(new ObjectPicker.HeaderInfo("glb_i_relationship_sort_r2", "Ui/Tooltip/ObjectPicker:Relationship", 40, true));
            if( bSelectingForeignSims )
            {
                list.Add(new ObjectPicker.HeaderInfo("glb_i_location_sort", "Ui/Tooltip/ObjectPicker:Location", 40, true));
            }

            List<ObjectPicker.RowInfo> preSelectedRows;
            List<ObjectPicker.TabInfo> data = MassageData( sims, bSelectingForeignSims, out preSelectedRows );

            List<ObjectPicker.RowInfo> pickedRows = ObjectPickerDialog.Show(modal, pauseType, title, buttonTrue, buttonFalse, data, list, numSelectableRows, position, true, preSelectedRows);
            if (pickedRows != null)
            {
                List<object> pickedItems = new List<object>();
                foreach (ObjectPicker.RowInfo rowInfo in pickedRows)
                {
                    pickedItems.Add(rowInfo.Item);
                }
                return pickedItems;
            }
            return null;
        }


        ///////////////////////// Static-builder /////////////////////////
        #region static-builder
        /// <summary>
        /// Builds a SimPickerInfo for a sim from another world
        /// </summary>
        /// <param name="actorDesc">miniSimDesc for actor</param>
        /// <param name="otherDesc">miniSimDesc for other sim</param>
        /// <param name="miniRel">miniRelationship between actor and otherdesc</param>
        /// <returns>content of a SimPickerInfo struct</returns>
        public static PhoneSimPicker.SimPickerInfo CreateForeignSimPickerInfo(Sims3.UI.CAS.IMiniSimDescription actorDesc, Sims3.UI.CAS.IMiniSimDescription otherDesc, Sims3.UI.CAS.IMiniRelationship miniRel)
        {
            // Fills in an entry for another sim as seen by the actor: CoWorker and PreSelected are
            // always false, Friend comes from AreFriends, RelationshipWithFirstName is the actor's
            // first name, and otherDesc becomes the returned object.
            PhoneSimPicker.SimPickerInfo c = new PhoneSimPicker.SimPickerInfo();
            c.FirstName = otherDesc.FirstName;
            c.LastName = otherDesc.LastName;
            c.Thumbnail = otherDesc.GetThumbnailKey((ThumbnailSize)2, 0);
            c.RelationshipText = Responder.Instance.GetRelationshipTextForPhonePickerDialog(actorDesc, otherDesc, miniRel.CurrentLTR);
            c.RelationShip = miniRel.CurrentLTRLiking;
            c.LtrType = miniRel.CurrentLTR;
            c.IsPetToPetRel = miniRel.IsPetToPetRelationship;
            c.CoWorker = false;
            c.Friend = miniRel.AreFriends();
            c.RelationshipWithFirstName = actorDesc.FirstName;
            c.SimDescription = otherDesc;
            c.HomeWorld = otherDesc.HomeWorld;
            c.PreSelected = false;
            return c;
        }
        #endregion
    }


}
