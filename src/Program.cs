/*
 * Takes a database file and a site ID, points the data layer at that file, loads the site's venue
 * into the shared cache, starts the interface, and after Enter stops its listener.
 */
using System;
using DatabaseHandlers;
using SdlUtils;

namespace ZapperInterface
{
    public class Program
    {
        //dotnet run --project src -- <database file> <site ID>
        public static void Main(string[] args)
        {
            long _SiteID = long.Parse(args[1]);
            DatabaseHandler.ConnectionString = "Data Source=" + args[0];
            DatabaseHandler.SQLLoad("SELECT * FROM SdVenues WHERE SiteID=" + _SiteID, SdlCache.ActiveVenue = new SdlVenue());

            new SuhZapperInterFace(_SiteID);
            Console.WriteLine("Polling Zapper for site " + _SiteID + " every minute; press Enter to stop.");
            Console.ReadLine();
            SuhZapperInterFace.StopListener();
        }
    }
}
