/*
 * Declares a persistable greeting card whose title, description, owner last name and thumbnail
 * name are settable, while PictureKey is read-only.
 */
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.UI.Dialogs
{
    [Persistable]
    public interface IGreetingCard
    {
        string Title { get; set; }

        string Description { get; set; }

        string OwnerLastName { get; set; }

        string ThumbnailName { get; set; }

        ResourceKey PictureKey { get; }

        IGameShareableItem GetShareableItem(List<Sims3.UI.Controller.SocialFeatures.CrossroadsFriendObject> friends);
    }
}
