/*
 * Abstract base whose subclasses implement AddApplicationScpiToEngine; every instance reaches the
 * same engine through the static InstrumentApplication.ApplicationScpiEngine.
 */
namespace Agilent.Cdf.Api.ApplicationFramework
{
    public abstract class ApplicationScpiBuilder
    {
        protected ApplicationScpiBuilder()
        {
        }

        public abstract void AddApplicationScpiToEngine();

        public ApplicationScpiEngine ApplicationScpiEngine
        {
            get { return InstrumentApplication.ApplicationScpiEngine; }
        }
    }
}
