/*
 * Uninstalls content, one item per iteration. Init builds a list of UninstallData entries from the
 * content manager, first one for each file name reported and then one for each package id. It sets
 * NumIterations to the total, and when there are none it logs a message and fails. ModifyContent
 * takes entry n, shows its package name in the window, uninstalls by package id and logs the
 * result text.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CustomContent;
using System;
using System.Collections.Generic;

namespace Sims3.UI
{
    public sealed class ContentUnInstallTask : BaseContentModify
    {
        /// <summary>
        /// One queued item; itemType records which enumeration produced it.
        /// </summary>
        struct UninstallData
        {
            public PackageId packageId;
            public UninstallItemType itemType;
            public string worldFile;  // used only when the type is WorldFile
        }
        
        enum UninstallItemType
        {
            PackageId,
            WorldFile,
        }
        
        UninstallData[] mUnInstallDataArray;
        int mUninstallDataArraySize;
                
        public ContentUnInstallTask(ContentInstallationController window)
            : base(window)
        {
            
        }

        public override bool Init()
        {
            if (base.Init())
            {
                // Reused for every entry. Because it is a struct, Add stores a copy, so later
                // changes do not alter entries already in the list.
                UninstallData uninstData = new UninstallData();
                
                List<UninstallData> uninstDataList = new List<UninstallData>();
                
                // first, add world file data
                string worldFile = ContentManagerModel.
                  GetFirstFilename();
                // A null or empty name ends the file enumeration; an empty first name skips it
                // entirely.
                if (!String.IsNullOrEmpty(worldFile))
                {
                    do
                    {
                        uninstData.itemType = UninstallItemType.WorldFile;
                        uninstData.worldFile = worldFile.Trim();
                        uninstDataList.Add(uninstData);
                        
                        worldFile = ContentManagerModel.GetNextFilename();
                    } while (!String.IsNullOrEmpty(worldFile));
                }
                                
                
                // second, add package id data
                PackageId pkgId = new PackageId();
                if (ContentManagerModel.GetFirstPackageId(
                  ref pkgId))
                {
                    do
                    {
                        uninstData.packageId = pkgId;
                        uninstData.itemType = UninstallItemType.PackageId;
                        // Package entries clear worldFile, which the reused struct may still hold
                        // from the file loop.
                        uninstData.worldFile = String.Empty;
                        uninstDataList.Add(uninstData);
                    } while (ContentManagerModel.GetNextPackageId(
                      ref pkgId));
                }
                
                // Array order is processing order: files first, then package ids.
                mUnInstallDataArray = uninstDataList.ToArray();
                mUninstallDataArraySize = uninstDataList.Count;

                int numIterations = mUninstallDataArraySize;
                if (numIterations <= 0)
                {
                    WindowController.LogOutput = Responder.Instance.LocalizationModel.
                      LocalizeString("Ui/Caption/Install:NoPackages");
                    return false;
                }
                NumIterations = numIterations;
                return true;
            }
            return false;

        }
                
        protected override void ModifyContent(int curIterationId)
        {
            // Indices outside the array are ignored.
            if (curIterationId < 0 || curIterationId >= mUninstallDataArraySize)
                return;

            UninstallData ud = mUnInstallDataArray[curIterationId];
            string contentName = DownloadContent.GetPackageName(ud.packageId);
            WindowController.ContentName = WindowController.ContentLabelText + contentName;
            // Yields once, after the name is shown and before the uninstall call.
            Simulator.Sleep(0);
            uint result = ContentManagerModel.UnInstallContent(ud.packageId);

            WindowController.LogOutput = contentName + ": " + GetResName(result);
        }
    
    }
}
