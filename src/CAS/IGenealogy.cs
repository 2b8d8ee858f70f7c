/*
 * Declares a family-tree node that links sims as parents, children, siblings and spouse, each
 * exposed as IGenealogy, so a tree can be walked in any direction. Clone and RestoreGeneology pair
 * to copy a node and later restore it.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    public interface IGenealogy
    {
        IGenealogy Clone();

        void RestoreGeneology(IGenealogy oldGeneology);

        void RemoveDirectRelation(IGenealogy other);

        void AddChild(IGenealogy child);

        void AddSibling(IGenealogy sibling);

        void Marry(IGenealogy other);

        IGenealogy ISpouse
        {
            get;
        }
        PartnerType PartnerType
        {
            get; set;
        }

        List<IGenealogy> IChildren { get; }

        List<IGenealogy> ISiblings { get; }

        List<IGenealogy> IParents { get; }

        IMiniSimDescription IMiniSimDescription { get; }

        bool IsAlive();
        bool IsHalfSibling(IGenealogy other);
    }
}
