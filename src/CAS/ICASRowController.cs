using System.Collections;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Metadata;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI.CAS
{
    // ICASRowController
    //
    // Parent class for the presenter that is able to create the
    // clothing item rows and pass them to the panel.
    //
    public interface ICASRowController
    {
        ItemGrid ContainerGrid { get; }

        CASClothingRow CurrentFocusedRow { get; set; }

        CASClothingRow TempFocusedRow { get; set; }
        CASPartPreset CurrentPreset { get; set; }
        ArrayList PartPresetsList { get;  }

        void SelectItem(CASPart part, CASPartPreset preset);
        void RemoveItem(BodyTypes partType);
        void OnRowInItemSelected(CASClothingRow row, BodyTypes bodyType);

        bool IsAccessoryType(BodyTypes type);
    }
}
