/*
 * Adapts RestSharp's callback-based ExecuteAsync to Tasks through a TaskCompletionSource that is
 * completed inside the callback.
 */
using System.Threading.Tasks;
using RestSharp;

namespace Fensalix.Core.Extensions
{
	public static class RestClientExtensions
	{
		public static Task<T> ExecuteTask<T>(this RestClient client, RestRequest restRequest) where T : new()
		{
			var tcs = new TaskCompletionSource<T>();
			client.ExecuteAsync<T>(restRequest, restResponse =>
			{
				// Only ResponseStatus.Error faults the task. Any other status, such as a timeout,
				// completes it with whatever Data holds.
				if (restResponse.ResponseStatus == ResponseStatus.Error)
				{
					tcs.SetException(restResponse.ErrorException);
				}
				else
				{
					tcs.SetResult(restResponse.Data);
				}
			});

			return tcs.Task;
		}

        public static Task<object> ExecuteTask(this IRestClient restClient, RestRequest restRequest)
        {
            var tcs = new TaskCompletionSource<object>();

			restClient.ExecuteAsync(restRequest, (restResponse, h) =>
            {
                if (restResponse.ResponseStatus == ResponseStatus.Error)
                {
                    tcs.SetException(restResponse.ErrorException);
                    return;
                }

                // The raw response is returned boxed as object, so reading its status or content
                // needs a cast.
                tcs.SetResult(restResponse);
            });

            return tcs.Task;
        }
	}
}
