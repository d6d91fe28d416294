/*
 * Declares a contract for documents exposing a readable and writable GPS location.
 */
using Ixviro.Media.Metadata.Gps;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
	public interface IGeoLocalizableDocument
	{
		GeoLocation GpsLocation { get; set; }
	}
}
