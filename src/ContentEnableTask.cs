/*
 * Enables or disables installed content packages, one per iteration. Init pulls every
 * package-enable record from the content manager into a list and sets NumIterations to its size.
 * ModifyContent applies record n and writes a localized result line to the installation window's
 * log.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CustomContent;
using System;
using System.Collections.Generic;

namespace Sims3.UI
{
    public sealed class ContentEnableTask : BaseContentModify
    {
        /// <summary>
        /// Filled by Init in enumeration order; the iteration index given to ModifyContent selects
        /// an entry.
        /// </summary>
        List<Sims3.SimIFace.CustomContent.PackageEnableData> mPackageEnableList;
        int mPackageEnableDataListSize;

        public ContentEnableTask(ContentInstallationController window)
            : base(window)
        {
            mPackageEnableList =
              new List<Sims3.SimIFace.CustomContent.PackageEnableData>();
        }
        public override bool Init()
        {
           if (!base.Init()) 
              return false;

            // First/next enumeration: a false return from GetFirst means there is nothing to
            // process; otherwise records are appended until GetNext returns false. A fresh
            // instance is passed to each call so every list entry holds its own record.
            Sims3.SimIFace.CustomContent.PackageEnableData pd = new PackageEnableData();
            if (ContentManagerModel.GetFirstPackageEnableData(
                ref pd))
            {
                do
                {
                    mPackageEnableList.Add(pd);
                    pd = new PackageEnableData();
                } while (ContentManagerModel.GetNextPackageEnableData(
                    ref pd));
                mPackageEnableDataListSize = mPackageEnableList.Count;

                int numIterations = mPackageEnableDataListSize;
                if (numIterations <= 0)
                {
                    WindowController.LogOutput = Responder.Instance.LocalizationModel.
                      LocalizeString("Ui/Caption/Install:ShouldNotChange");
                    return false;
                }
                NumIterations = numIterations;
                return true;
            }
            
            // cannot get first, just return false
            WindowController.LogOutput = Responder.Instance.LocalizationModel.
                LocalizeString("Ui/Caption/Install:NoInstalledFound");
            return false;
        }

        protected override void ModifyContent(int curIterationId)
        {
            // Indices outside the list are ignored.
            if (curIterationId < 0 || curIterationId >= mPackageEnableDataListSize)
                return;

            PackageEnableData pd = mPackageEnableList[curIterationId];
            // GetResName turns the result code into text, and the log line reads as the localized
            // enabling or disabling prefix, the package name, then that text.
            uint result = DownloadContent.SetPackageEnabled(pd.packageId,
              pd.enabled);
            string contentName = DownloadContent.GetPackageName(pd.packageId);
            string pdex = (pd.enabled) ? 
              Responder.Instance.LocalizationModel.LocalizeString(
              "Ui/Caption/Install:EnablingSpace") : 
              Responder.Instance.LocalizationModel.LocalizeString(
              "Ui/Caption/Install:DisablingSpace");
            WindowController.LogOutput = String.Format("{0} {1}: {2}", pdex, 
              contentName, GetResName(result));
        }
    }
}
