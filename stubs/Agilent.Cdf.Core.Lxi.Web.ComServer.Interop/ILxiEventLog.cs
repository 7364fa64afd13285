// Stand-in for the LXI web COM server's interop interface ILxiEventLog; src/ calls none of its members.
namespace Agilent.Cdf.Core.Lxi.Web.ComServer.Interop
{
    /// <summary>
    /// The LXI event log handed to the web server.
    /// </summary>
    public interface ILxiEventLog
    {
    }
}
