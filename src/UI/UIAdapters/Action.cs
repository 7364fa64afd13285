using System;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
    /// <summary>
    /// Action is the basic abstract class for all UISessionContainer actions.
    ///
    /// Subclasses should define a public method which will kick-off the action. This is generally a Go method which
    /// will kick-off an acquisition, but may also be a method to start an animation or change the state of another
    /// UI elemnt in the UI. The method should have a sessionId argument, which is the sessionId of the UISession
    /// calling the Action (and is going to be changed by the Action).
    ///
    /// To avoid invalid method calls, subclasses should also define boolean properties with commmonly used names for the
    /// Enable and Visible properties. Each property should set and get both sessionId specific properties and any common action's
    /// properties (such as m_enabled or m_visible).
    ///
    /// Methods of a subclass of Action do not automatically update the UI -- instead, they will update the values of the Action's
    /// public properties. These public properties should include pointers to the adpaters which are going to be updated
    /// by the Action. For prompts, these should be Prompts and Menus. For data areas, these shoudl be references to
    /// the data area. For markers, these may be references to the adapters for the display and also references
    /// to the data area value which is being updateed. Some data area updates will also require calls to the
    /// UISession object, which should be supplied as a reference as well.
    ///
    /// By default, Actions are singletons. Some actions will have display dialogs in which the user can input a new value.
    /// These must be singleton to ensure that there is only a single instance of the dialog box created on the screen.
    /// </summary>
    public abstract class Action
    {
        /// <summary>
        /// The base keeps only a name. The kick-off method, the per-session Enabled and Visible
        /// properties and the adapter references described above belong in subclasses, and the
        /// protected constructor means only subclasses create instances.
        /// </summary>
        private string m_name;

        /// <summary>
        /// Name of the action.
        /// </summary>
        internal string Name
        {
            // Internal, so code outside this assembly cannot read or set it. Null until assigned;
            // nothing checks for empty or duplicate names.
            get { return this.m_name; }
            set { this.m_name = value; }
        }

        /// <summary>
        /// Default constructor
        ///
        /// </summary>
        protected Action()
        {
        }
    }
}
