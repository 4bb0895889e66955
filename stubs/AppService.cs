// Plain stand-in for the Windows app service host (Windows.ApplicationModel.AppService): one
// connection between the calling app and the service, in one process.
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel.AppService
{
    public sealed class AppServiceTriggerDetails
    {
        public string CallerPackageFamilyName { get; set; }
        public AppServiceConnection AppServiceConnection { get; set; }
    }

    public sealed class AppServiceConnection
    {
        public event Action<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        /// <summary>
        /// The calling app's side: hands the message to the service. The task finishes with the
        /// service's response, and never when the service does not answer.
        /// </summary>
        public Task<ValueSet> SendMessageAsync(ValueSet message)
        {
            var request = new AppServiceRequest(message);
            RequestReceived?.Invoke(this, new AppServiceRequestReceivedEventArgs(request));
            return request.Response.Task;
        }
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        public AppServiceRequest Request { get; }

        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request)
        {
            Request = request;
        }
    }

    public sealed class AppServiceRequest
    {
        internal readonly TaskCompletionSource<ValueSet> Response = new TaskCompletionSource<ValueSet>();

        public ValueSet Message { get; }

        internal AppServiceRequest(ValueSet message)
        {
            Message = message;
        }

        public Task SendResponseAsync(ValueSet message)
        {
            Response.SetResult(message);
            return Task.CompletedTask;
        }
    }
}
