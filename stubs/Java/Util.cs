// Stand-in for Java.Util and Java.Net (Java class library): the time unit of waits; Java.Net is imported but unused.
namespace Java.Util.Concurrent
{
    public enum TimeUnit
    {
        Milliseconds
    }
}

namespace Java.Net
{
}
