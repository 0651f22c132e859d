// Stand-in for the outside push SDK (not the real thing): the calls the message bill makes, logged
// for the push server, which can't be reached from here.
namespace MiPush_SDK_Server
{
    public class MiMessage
    {
        public int Notify_Type { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Payload { get; set; }
        public string Restricted_Package_Name { get; set; }
    }

    public class Sender
    {
        private readonly string _appSecret;

        public Sender(string appSecret) { _appSecret = appSecret; }

        /// <summary>Hands the message for the alias to the push server: the call goes into the log.</summary>
        public Result SendToAlias(MiMessage message, string alias, int retries)
        {
            HostStandIn.Host.Write("mipush SendToAlias " + alias + " " + HostStandIn.Host.ToJson(message));
            return new Result { ErrorCode = new ErrorCode { Description = "sent to " + alias } };
        }
    }

    public class Result
    {
        public ErrorCode ErrorCode { get; set; }
    }

    public class ErrorCode
    {
        public string Description { get; set; }
    }

    /// <summary>How a push message is addressed.</summary>
    public enum PushAPIType
    {
        SendToAlias = 1,
    }
}
