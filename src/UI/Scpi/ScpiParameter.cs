/*
 * Base for SCPI parameters that are each bound to one non-null DataElement. Subclasses supply the
 * first-character test, the parsing into a UITransaction and the response formatting. The static
 * constructor loads the SCPI custom-string resources and registers them with the status system. It
 * also hooks the test reset event, so every reset registers them again. By default InitializeNode
 * builds one command and one query, each holding only this parameter, with empty UI actions.
 */
using System;
using System.Resources;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// Base class for all ScpiParameter classes.
    /// </summary>
    public abstract class ScpiParameter
    {
        private DataElement m_dataElement;
        private bool m_isOptional;

        internal abstract bool IsValidFirstChar(char firstCharacter);
        internal abstract void ParseParameter(ScpiReader reader, UITransaction transaction);
        internal abstract void FormatResponse(ScpiWriter writer, UITransaction transaction);

        // for tests
        static ScpiParameter()
        {
            // Subscribing before the first Initialize means each later test reset calls Initialize
            // again and registers the message catalog once more.
            TestUtil.OnRestoreInitialState += new EventHandler(Test.RestoreInitialState);
            Initialize();
        }

        static ResourceManager s_customStrings;

        private static void Initialize()
        {
            if (s_customStrings == null)
            {
                // The ResourceManager is created only on the first call and reused after that;
                // RegisterMessageCatalog still runs on every call.
                s_customStrings = new ResourceManager("Agilent.Cdf.Api.UI.Scpi.ScpiCustomStrings", typeof(ScpiParameter).Assembly);
            }

            StatusSystem.RegisterMessageCatalog(typeof(ScpiCustomStrings), s_customStrings);
        }


        protected ScpiParameter(DataElement dataElement)
        {
            if (dataElement == null)
            {
                throw new ArgumentNullException("dataElement");
            }
            this.m_dataElement = dataElement;
        }

        /// <exclude />
        protected internal DataElement DataElement
        {
            get { return this.m_dataElement; }
        }

        /// <summary>
        /// Virtual, so a subclass can build its own nodes. Both outputs are always assigned, as out
        /// parameters require.
        /// </summary>
        internal virtual void InitializeNode(out ScpiCommand command, out ScpiQuery query)
        {
            command = new ScpiCommand(new ScpiParameter[] { this }, CommandUIAction.Empty);
            query = new ScpiQuery(null, QueryUIAction.Empty, new ScpiParameter[] { this });
        }

        /// <summary>
        /// Specifies whether the parameter is required or optional. 
        /// </summary>
        /// <returns>True if parameter is optional.</returns>
        public virtual bool IsOptional
        {
            // Defaults to false until a caller sets it; subclasses may override both accessors.
            get { return this.m_isOptional; }
            set { this.m_isOptional = value; }
        }

        static class Test
        {
            public static void RestoreInitialState(object sender, EventArgs e)
            {
                ScpiParameter.Initialize();
            }
        }
    }
}
