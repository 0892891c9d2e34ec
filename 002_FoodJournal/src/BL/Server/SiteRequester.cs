using System.Threading.Tasks;
using FoodJournal.Framework.Models;

namespace FoodJournal.BL.Server
{
    /// <summary>
    /// Performs one SiteRequest: a GET of its URL, or a POST of its Data when there is some; the reply body or null.
    /// </summary>
    public static class SiteRequester
    {
        public static Task<string> MakeOne(SiteRequest request)
        {
            return request.Data == null ? ServerCall.MakeGetRequest(request.URL) : ServerCall.MakePostRequest(request.URL, request.Data, false, true);
        }
    }
}
