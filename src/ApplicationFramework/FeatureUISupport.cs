namespace Agilent.Cdf.Api.ApplicationFramework
{
    /// <summary>
    /// Base class for the user interface support of a feature.
    /// It keeps track of the controller of the feature.
    /// </summary>
    public abstract class FeatureUISupport
    {
        private IFeatureController m_controller;

        protected FeatureUISupport(IFeatureController controller) 
        {
            this.m_controller = controller;
        }

        /// <summary>
        /// Keep track of the controller of the feature.
        /// </summary>
        public IFeatureController Controller
        {
            get { return m_controller; }
            protected set { m_controller = value; }
        }
    }
}
