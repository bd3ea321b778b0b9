using System.Threading.Tasks;

namespace MVC.Models.Builders
{
    /// <summary>
    /// Makes a placemark's context from its values; the icon is kept as a URL, not downloaded.
    /// </summary>
    public class PlacemarkContextBuilder
    {
        public Task<PlacemarkContext> Build(string name, GeoPoint point, int fontColor, int color, string iconUrl) =>
            Task.FromResult(new PlacemarkContext
            {
                Table = new PlacemarkTable
                {
                    Name = name, Longitude = point.Longitude, Latitude = point.Latitude, Altitude = point.Altitude,
                    FontColor = fontColor, Color = color, IconUrl = iconUrl
                }
            });
    }
}
