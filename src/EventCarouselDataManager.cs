/*
 * Loads event carousel rows from Blueprints/db_EventCarousel.json, with AllowedToUseLocalJSON
 * turned off in the constructor.
 */
using System.IO;

using MisaFen;
using UnityEngine;

public class EventCarouselDataManager : DataManager<EventCarouselDataManager, EventCarouselData>
{
    public EventCarouselDataManager()
    {
        AllowedToUseLocalJSON = false;
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_EventCarousel.json");
    }
}
