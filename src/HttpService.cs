/*
 * Exposes one shared HttpClient instance for the whole application to reuse.
 */
using System.Net.Http;

namespace NamazVaktiApp
{
    public static class HttpService
    {
        public static readonly HttpClient Client = new HttpClient();
    }
}
