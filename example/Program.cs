// Plays the Windows app service host: starts AppServiceTask for the caller named on the command
// line, sends it each JSON line of standard input and prints the reply's "response".
using System;
using System.Text.Json;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;

namespace ZenleNex
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <caller package family name>");
                return 1;
            }
            var connection = new AppServiceConnection();
            var taskInstance = new BackgroundTaskInstance
            {
                TriggerDetails = new AppServiceTriggerDetails { CallerPackageFamilyName = args[0], AppServiceConnection = connection }
            };
            new AppServiceTask().Run(taskInstance);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var message = new ValueSet();
                foreach (var field in JsonDocument.Parse(line).RootElement.EnumerateObject())
                {
                    message.Add(field.Name, field.Value.ValueKind == JsonValueKind.String ? field.Value.GetString() : field.Value);
                }
                var reply = connection.SendMessageAsync(message);
                Console.WriteLine(reply.Wait(TimeSpan.FromSeconds(2)) ? reply.Result["response"] : "(no response)");
            }

            // The caller has gone away: the host cancels the task.
            taskInstance.Cancel(BackgroundTaskCancellationReason.Abort);
            return 0;
        }
    }
}
