/*
 * Installs content files, one per iteration. Init reads the file names from the content manager,
 * trimming each, and sets NumIterations to their count; when there are none it logs a message and
 * fails. ModifyContent installs file n, shows its name in the window and logs the result.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CustomContent;
using System;
using System.Collections.Generic;

namespace Sims3.UI
{
    public sealed class ContentInstallTask : BaseContentModify
    {
        string[] mFileArray;
        int mFileArraySize;
        
        public ContentInstallTask(ContentInstallationController window)
            : base(window)
        {
            
        }
        
        public override bool Init()
        {
            if (base.Init())
            {
                // calculate the number of packages to install off the table
                
                List<string> tmpStringList = new List<string>();
                // The enumeration ends when GetNextFilename returns null.
                for (string file = ContentManagerModel.GetFirstFilename();
                  file != null; file = ContentManagerModel.GetNextFilename())
                {
                    tmpStringList.Add(file.Trim());
                }
                mFileArray = tmpStringList.ToArray();
                mFileArraySize = tmpStringList.Count;

                int numIterations = mFileArraySize;
                if (numIterations <= 0)
                {
                    WindowController.LogOutput = Responder.Instance.
                      LocalizationModel.LocalizeString(
                      "Ui/Caption/Install:NoPackagesInstall");
                    return false;
                }
                
                
                NumIterations = numIterations;
                return true;
            }
            return false;

        }
                
        protected override void ModifyContent(int curIterationId)
        {
            if (curIterationId < 0 || curIterationId >= mFileArraySize)
                return;

            string file = mFileArray[curIterationId];
            // Only the part after the last slash or backslash is shown, so
            // "packs/sub\house.package" becomes "house.package"; a name without separators is
            // shown whole. The full path is still what gets installed.
            int slashIndex = file.LastIndexOfAny(new char[] { '\\', '/' });

            string contentName = (slashIndex >= 0) ? file.Substring(slashIndex + 1) : file;
            WindowController.ContentName = WindowController.ContentLabelText + contentName;

            // Yields once before the install call.
            Simulator.Sleep(0);
            uint result = ContentManagerModel.InstallContent(file);
            WindowController.LogOutput = contentName + ": " + GetResName(result);
        }
    
    }
}
