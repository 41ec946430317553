using System.Net.Http;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
    public static class HttpResponseMessageExtension
    {
        /// <summary>
        /// The response body as text; an empty string when there is no body.
        /// </summary>
        public static async Task<string> GetMessage(this HttpResponseMessage response)
        {
            if (response?.Content == null)
            {
                return "";
            }
            return await response.Content.ReadAsStringAsync();
        }
    }
}
