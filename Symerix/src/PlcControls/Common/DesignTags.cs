namespace Symerix.PlcControls.Common
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows.Forms;

    using Symerix.PlcDrivers;
    using Symerix.Tagdatabase;
    using LandaDex;

    /// <summary>
    /// Main class for implementing communication between the PLC, 
    /// program, and GUI design. 
    /// </summary>
    public class DesignTags
    {
        /// <summary>
        /// Key = WinValueUpdater.
        /// Value = UserTags object.
        /// </summary>
        /// <remarks>
        /// Implemented only to allow for derived
        /// classes to access this dictionary.
        /// </remarks>
        public Dictionary<WinValueUpdater, UserTags> PlcControls
        {
            get
            {
                // A new dictionary is built on every access, so adding or removing entries here
                // does not change the registered controls. The UserTags values are the same
                // objects as in the collection.
                Dictionary<WinValueUpdater, UserTags> winControls =
                    new Dictionary<WinValueUpdater, UserTags>();
                WinValueUpdater winControl;

                foreach (KeyValuePair<ValueUpdaterBase, UserTags> kvp in
                    UIControlsCollection)
                {
                    // Controls whose type carries an enabled PlcControlAttribute are left out,
                    // even when their key is a WinValueUpdater.
                    if (!kvp.Key.IsPlcControlClass)
                    {
                        winControl = kvp.Key as WinValueUpdater;
                        if (winControl != null)
                        winControls.Add(winControl, kvp.Value);
                    }
                }

                return winControls;
            }
        }

        /// <summary>
        /// Tags requested by the program that are not available 
        /// from Plc device. 
        /// </summary>
        public List<string> MissingTags = new List<string>(10);


        /// <summary>UI controls collection.</summary>
        private Dictionary<ValueUpdaterBase, UserTags> UIControlsCollection =
            new Dictionary<ValueUpdaterBase, UserTags>();


        /// <summary>
        /// DesignTags class initialisation.
        /// </summary>
        public DesignTags()
        {
            MissingTags.Clear();
        }

        #region ADD Functions

        #region Add Windows Controls
        /// <summary>
        /// Add a windows control to tags manager list.
        /// </summary>
        /// <param name="aControl">Windows Control.</param>
        public void Add(Control aControl)
        {
            // Construct the UIControl key
            var winKey = new WinValueUpdater(aControl, null);

            // The key is a freshly built object, so an existing entry is found only if the key
            // type's equality treats it as equal.
            if (!UIControlsCollection.ContainsKey(winKey))
            {
                // A control registered without tags ends up with null ControlTags after assignment
                // and is listed with no missing tags.
                UIControlsCollection.Add(winKey, new UserTags());
            }
        }

        /// <summary>
        /// Add a windows control to tags manager list.
        /// </summary>
        /// <param name="aControl">Windows Control.</param>
        /// <param name="aFormatDelegate">User supplied Delegate to handle 
        /// formatting.</param>
        public void Add(Control aControl, WinControlFormatting aFormatDelegate)
        {
            // Construct the UIControl key
            var winKey = new WinValueUpdater(aControl, aFormatDelegate);

            if (!UIControlsCollection.ContainsKey(winKey))
            {
                UIControlsCollection.Add(winKey, new UserTags());
            }
        }

        /// <summary>
        /// Add a windows control to tags manager list.
        /// </summary>
        /// <param name="aControl">Windows Control.</param>
        /// <param name="aTag">Corresponding tag.</param>
        public void Add(Control aControl, string aTag)
        {
            // A null tag becomes a one-element array holding null rather than an empty list.
            string[] tags = new string[] { aTag };
            this.Add(aControl, null, tags);
        }

        /// <summary>
        /// Add a windows control to tags manager list.
        /// </summary>
        /// <param name="aControl">Windows Control.</param>
        /// <param name="aTag">Corresponding tag.</param>
        /// <param name="aFormatDelegate">User supplied Delegate to handle 
        /// formatting.</param>
        public void Add(
            Control aControl,
            string aTag,
            WinControlFormatting aFormatDelegate)
        {
            string[] tags = new string[] { aTag };
            this.Add(aControl, aFormatDelegate, tags);
        }

        /// <summary>
        /// Add a windows control to tags manager list.
        /// </summary>
        /// <param name="aControl">Windows Control.</param>
        /// <param name="aFormatDelegate">User supplied Delegate to handle 
        /// formatting.</param>
        /// <param name="aTags">Corresponding tag(s).</param>
        public void Add(
            Control aControl,
            WinControlFormatting aFormatDelegate,
            params string[] aTags)
        {
            // Construct the UIControl key
            var winKey = new WinValueUpdater(aControl, aFormatDelegate);

            if (!UIControlsCollection.ContainsKey(winKey))
            {
                // The tag array is copied into UserTags, so later changes to the caller's array do
                // not affect the registration.
                UIControlsCollection.Add(winKey, new UserTags(aTags));
            }
        }

        /// <summary>
        /// Add a windows control to tags manager list.
        /// </summary>
        /// <param name="aControl">Windows Control.</param>
        /// <param name="aFormatDelegate">User supplied Delegate to handle 
        /// formatting.</param>
        /// <param name="aTags">Corresponding tags.</param>
        /// <remarks>For backward compatiblility;
        /// Older code using <c>static List&lt;string&gt; ...</c></remarks>
        public void Add(
            Control aControl,
            List<string> aTags,
            WinControlFormatting aFormatDelegate)
        {
            // Construct the UIControl key
            var winKey = new WinValueUpdater(aControl, aFormatDelegate);

            if (!UIControlsCollection.ContainsKey(winKey))
            {
                // The caller's list is copied, so later changes to a shared static list do not
                // affect this control.
                UIControlsCollection.Add(winKey, new UserTags(aTags));
            }
        }

        #endregion


        #region Add Plc Controls

        /// <summary>
        /// Add control with IPlcControl interface.
        /// </summary>
        /// <param name="aControl">Windows Control implementing 
        /// IPlcControl interface.</param>
        public void Add(IPlcControl aControl)
        {
            // Construct the UIControl key
            var plcKey = new PlcValueUpdater(aControl, null);

            if (!UIControlsCollection.ContainsKey(plcKey))
            {
                UIControlsCollection.Add(plcKey, new UserTags());
            }
        }

        /// <summary>
        /// Add control with IPlcControl interface.
        /// </summary>
        /// <param name="aControl">Windows Control implementing 
        /// IPlcControl interface.</param>
        /// <param name="aFormatDelegate">User supplied Delegate to handle 
        /// formatting.</param>
        public void Add(IPlcControl aControl, PlcControlFormatting aFormatDelegate)
        {
            // Construct the UIControl key
            var plcKey = new PlcValueUpdater(aControl, aFormatDelegate);

            if (!UIControlsCollection.ContainsKey(plcKey))
            {
                UIControlsCollection.Add(plcKey, new UserTags());
            }
        }

        /// <summary>
        /// Add control with IPlcControl interface.
        /// </summary>
        /// <param name="aControl">Windows Control implementing 
        /// IPlcControl interface.</param>
        /// <param name="aTag">Corresponding tag.</param>
        public void Add(IPlcControl aControl, string aTag)
        {
            // A null tag becomes a one-element array holding null rather than an empty list.
            string[] tags = new string[] { aTag };
            this.Add(aControl, null, tags);
        }

        /// <summary>
        /// Add control with IPlcControl interface.
        /// </summary>
        /// <param name="aControl">Windows Control implementing 
        /// IPlcControl interface.</param>
        /// <param name="aTag">Corresponding tag.</param>
        /// <param name="aFormatDelegate">User supplied Delegate to handle 
        /// formatting.</param>
        public void Add(
            IPlcControl aControl,
            string aTag,
            PlcControlFormatting aFormatDelegate)
        {
            string[] tags = new string[] { aTag };
            this.Add(aControl, aFormatDelegate, tags);
        }

        /// <summary>
        /// Add control with IPlcControl interface.
        /// </summary>
        /// <param name="aControl">Windows Control.</param>
        /// <param name="aFormatDelegate">User supplied Delegate to handle 
        /// formatting.</param>
        /// <param name="aTags">Corresponding tag(s).</param>
        public void Add(
            IPlcControl aControl,
            PlcControlFormatting aFormatDelegate,
            params string[] aTags)
        {
            // Construct the UIControl key
            var plcKey = new PlcValueUpdater(aControl, aFormatDelegate);

            if (!UIControlsCollection.ContainsKey(plcKey))
            {
                UIControlsCollection.Add(plcKey, new UserTags(aTags));
            }
        }

        /// <summary>
        /// Add PlcControl to tags manager list.
        /// </summary>
        /// <param name="aControl">Windows Control.</param>
        /// <param name="aFormatDelegate">User supplied Delegate to handle 
        /// formatting.</param>
        /// <param name="aTags">Corresponding tag(s).</param>
        /// <remarks>For backward compatiblility;
        /// Older code using <c>static List&lt;string&gt; ...</c></remarks>
        public void Add(
            IPlcControl aControl,
            List<string> aTags,
            PlcControlFormatting aFormatDelegate)
        {
            // Construct the UIControl key
            var plcKey = new PlcValueUpdater(aControl, aFormatDelegate);

            if (!UIControlsCollection.ContainsKey(plcKey))
            {
                UIControlsCollection.Add(plcKey, new UserTags(aTags));
            }
        }




        #endregion


        #endregion


        #region CLASSES derived from DesignTags class

        #region DesignTagsException

        /// <summary>
        /// Sample <see cref="DesignTags"/> specific exception.
        /// </summary>
        public class DesignTagsException : Exception
        {
            /// <summary>
            /// Initializes a new instance of the 
            /// <see cref="DesignTagsException"/> class.
            /// </summary>
            /// <param name="aMsg">Exception message.</param>
            public DesignTagsException(string aMsg)
                : base("DesignTags. " + aMsg)
            { }
        }
        #endregion


        #region UIUpdateHelper

        /// <summary>
        /// Holds a delegate returning updated Plc values.
        /// </summary>
        public class UIUpdateHelper
        {
            public GetUpdatedPlcValueDelegate delegate_UpdatedPlcValue;

            public UIUpdateHelper(GetUpdatedPlcValueDelegate aFunc)
            {
                delegate_UpdatedPlcValue = aFunc;
            }

            /// <summary>
            /// The int result comes from the supplied function; nothing in this class interprets
            /// it.
            /// </summary>
            public delegate int GetUpdatedPlcValueDelegate(
                PlcManager.UpdatedTagsEventArgs aUte);
        }
        #endregion


        #region WinPlcControlTag class

        /// <summary>
        /// Object stored in the .Tag property of WinForms controls;
        /// <br/>Or in the .Tag property of <see cref="IPlcControl"/> 
        /// objects.
        /// <br/>
        /// Keeps object locally for handling.
        /// </summary>
        public class WinPlcControlTag
        {
            /// <summary>Plc device manager.</summary>
            public PlcManager Plc;
            /// <summary>TagList subset.</summary>
            public TagList ControlTags;

            /// <summary>
            /// Intialize to default tags. 
            /// </summary>
            /// <param name="aPlcManager"></param>
            public WinPlcControlTag(PlcManager aPlcManager)
            {
                Plc = aPlcManager;
                this.ControlTags = null;
            }

            /// <summary>
            /// Intialize to default tags. 
            /// </summary>
            /// <param name="aPlcManager"></param>
            /// <param name="aControlTags"></param>
            public WinPlcControlTag(PlcManager aPlcManager, TagList aControlTags)
            {
                Plc = aPlcManager;
                this.ControlTags = aControlTags;
            }
        }
        #endregion


        #region ValueUpdaterBase

        /// <summary>
        /// Basic class for user implementation of a UIControl Key.
        /// </summary>
        public class ValueUpdaterBase
        {
            protected bool m_IsPlcControlClass;

            PlcControlAttribute.ControlTypesEnum m_ControlType;

            public ValueUpdaterBase()
            {
            }

            /// <summary>
            /// Cecks if the class uses the PlcControlAttribure.
            /// If not, the control is a simple control.
            /// If so, the cotrol has the method .PlcRefesh().
            /// </summary>
            /// <param name="aObject"></param>
            /// <returns></returns>
            protected bool CheckIsPlcControl(object aObject)
            {
                if (aObject != null)
                {
                    // Passing true includes attributes inherited from base classes, so a derived
                    // control picks up its base's PlcControlAttribute.
                    object[] attributes =
                        aObject.GetType().GetCustomAttributes(true);

                    foreach (object theAttribute in attributes)
                    {
                        if (theAttribute is PlcControlAttribute)
                        {
                            PlcControlAttribute plcAttr =
                                theAttribute as PlcControlAttribute;

                            this.m_IsPlcControlClass = plcAttr.IsPlcControl;

                            this.m_ControlType = plcAttr.ControlType;

                            // Only the first PlcControlAttribute found is used.
                            return plcAttr.IsPlcControl;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Is the target a PlsControl class? Otherwise, it is simple
            /// windows control.
            /// </summary>
            /// <remarks>
            /// Note: The <see cref="PlcControlAttribute"/>  has to be defined 
            /// in every control class that makes use of the new PlcControl 
            /// interface; it can be inherited.
            /// <para>The <see cref="IPlcControl"/> defines a <c>PlcRefresh()</c> 
            /// method.
            /// </para>
            /// </remarks>
            public bool IsPlcControlClass
            {
                get
                {
                    return this.m_IsPlcControlClass;
                }
            }

            public PlcControlAttribute.ControlTypesEnum ControlType
            {
                get
                {
                    return this.m_ControlType;
                }
            }

            public virtual void Refresh()
            {
                return;
            }
        }
        #endregion


        #region WinValuUpdater : ValueUpdaterBase

        /// <summary>
        /// Dictionary key class for values to be updated:
        /// Windows Control.
        /// </summary>
        public class WinValueUpdater : ValueUpdaterBase
        {
            private Control m_WinControl;

            private WinControlFormatting FormatDelegate;


            public WinValueUpdater()
            {
            }

            /// <summary>
            /// User Control key, using a user-defined Formatting object.
            /// </summary>
            /// <param name="aControl"></param>
            public WinValueUpdater(
                Control aControl,
                WinControlFormatting aFormatDelegate)
            {
                this.m_WinControl = aControl;

                this.FormatDelegate = aFormatDelegate;

                // A PlcControlAttribute on the control's type marks the key as a Plc control when
                // its IsPlcControl is true.
                this.m_IsPlcControlClass = this.CheckIsPlcControl(aControl);
            }

            /// <summary>
            /// Gets Windows Control object.
            /// </summary>
            public Control WinControl
            {
                get
                {
                    return this.m_WinControl;
                }
            }

            public override void Refresh()
            {
                WinPlcControlTag plcInfo;

                if (this.m_WinControl != null)
                {
                    plcInfo = this.WinControl.Tag as WinPlcControlTag;
                    if (plcInfo != null)
                    {
                        // Handle updating procedure for specific controls
                        if (this.FormatDelegate == null)
                        {
                            //ControlTags should be set to a value different than
                            // null; otherwise, target controls was likely not 
                            // found on Plc device.
                            if (plcInfo.ControlTags == null ||
                                plcInfo.ControlTags.Count == 0)
                                return;

                            // Only the first matched tag drives the display. Further tags are
                            // reachable only through a format delegate.
                            TagElement tag = plcInfo.ControlTags[0];
                            // The type checks are independent rather than else-if, so a control
                            // matching several types is updated once per match.
                            if (this.m_WinControl is CheckBox)
                            {
                                CheckBox t = this.m_WinControl as CheckBox;
                                t.Checked = tag.PlcValueBool;
                            }

                            if (this.m_WinControl is TextBox)
                            {
                                TextBox t = this.m_WinControl as TextBox;
                                t.Text = tag.PlcValue;
                            }

                            if (this.m_WinControl is Label)
                            {
                                Label t = this.m_WinControl as Label;
                                t.Text = tag.PlcValue;
                            }

                            if (this.m_WinControl is ProgressBar)
                            {
                                ProgressBar t = this.m_WinControl
                                    as ProgressBar;
                                // The value is rounded and kept within Minimum..Maximum, for
                                // example 150 on a 0..100 bar shows 100.
                                t.Value = (int)Math.Max(t.Minimum, Math.Min(t.Maximum,
                                    Math.Round(Convert.ToDouble(tag.PlcValue))));
                            }

                            if (this.m_WinControl is NumericUpDown)
                            {
                                NumericUpDown t = this.m_WinControl
                                    as NumericUpDown;
                                // The value is kept within the control's Minimum..Maximum. For
                                // example, "42.5" becomes 42.5.
                                t.Value = Math.Max(t.Minimum, Math.Min(t.Maximum,
                                    Convert.ToDecimal(Convert.ToDouble(tag.PlcValue))));
                            }
                        }
                        else
                        {
                            // A tag list was provided - sanity check
                            if (plcInfo.ControlTags != null)
                                this.FormatDelegate(this.m_WinControl, plcInfo);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Sample Delegate to update windows control information.
        /// </summary>
        public delegate void WinControlFormatting(
            Control aControl,
            WinPlcControlTag aPlcInfo);

        #endregion


        #region PlcValuUpdater : ValueUpdaterBase

        /// <summary>
        /// Dictionary key class for values to be updated:
        /// IPlcControl object.
        /// </summary>
        public class PlcValueUpdater : ValueUpdaterBase
        {
            private IPlcControl m_PlcControl;

            private PlcControlFormatting FormatDelegate;

            public PlcValueUpdater()
            {
            }

            /// <summary>
            /// User Control key, using a user-defined Formatting object.
            /// </summary>
            /// <param name="aControl"></param>
            public PlcValueUpdater(
                IPlcControl aControl,
                PlcControlFormatting aFormatDelegate)
            {
                this.m_PlcControl = aControl;

                this.FormatDelegate = aFormatDelegate;

                // Same rule as for Windows controls: the attribute's IsPlcControl value decides the
                // flag.
                this.m_IsPlcControlClass = this.CheckIsPlcControl(aControl);
            }


            /// <summary>
            /// Gets Windows Control object.
            /// </summary>
            public IPlcControl PlcControl
            {
                get
                {
                    return this.m_PlcControl;
                }
            }

            public override void Refresh()
            {
                WinPlcControlTag plcInfo;

                if (this.m_PlcControl != null)
                {
                    plcInfo = this.m_PlcControl.Tag as WinPlcControlTag;
                    if (plcInfo != null)
                    {
                        // Handle updating procedure for specific controls
                        if (this.FormatDelegate == null)
                        {
                            // Call PlcControl native call
                            this.m_PlcControl.PlcRefresh();
                        }
                        else
                        {
                            // Unlike the Windows control path, the delegate is called even when
                            // ControlTags is null.
                            this.FormatDelegate(this.m_PlcControl, plcInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sample Delegate to update Plc control information.
        /// </summary>
        public delegate void PlcControlFormatting(
            IPlcControl aPlcControl,
            WinPlcControlTag aPlcInfo);

        #endregion


        #region UserTags class

        /// <summary>
        /// Contains the required Plc Tags list.
        /// <br/>Helper class.
        /// </summary>
        public class UserTags
        {
            /// <summary>Tags list.</summary>
            private List<string> m_Tags = new List<string>(1);

            /// <summary>
            /// Empty <see cref="Tags"/> list.
            /// </summary>
            /// <remarks>This represents the most normal use case and where access
            /// is made to the Plc Tag information.
            /// </remarks>
            public UserTags()
            { }

            /// <summary>
            /// Initialize <see cref="Tags"/> list.
            /// </summary>
            /// <param name="aTags">Opional array of strings.</param>
            public UserTags(params string[] aTags)
            {
                if (aTags != null)
                {
                    // Capacity is raised once before AddRange, so the copy needs no repeated
                    // growth. A null array leaves the list empty.
                    if (aTags.Length > m_Tags.Capacity)
                        m_Tags.Capacity = aTags.Length;
                    this.m_Tags.AddRange(aTags);
                }
            }

            /// <summary>
            /// Initialize <see cref="Tags"/> list.
            /// </summary>
            /// <param name="aTags">Opional array of strings.</param>
            /// <remarks>For backward compatility with code that used
            /// <c>static List&lt;string&gt;</c> objects to build tag list.</remarks>
            public UserTags(List<string> aTags)
            {
                if (aTags != null)
                {
                    // Capacity is raised once before AddRange, so the copy needs no repeated
                    // growth. A null list leaves the tags empty.
                    if (aTags.Count > m_Tags.Capacity)
                        m_Tags.Capacity = aTags.Count;
                    this.m_Tags.AddRange(aTags);
                }
            }

            /// <summary>
            /// List of tags corresponding to user Control.
            /// </summary>
            /// <remarks>Use this collection when the framework
            /// is used onky for communication with Plc.</remarks>
            public List<string> Tags
            {
                get
                {
                    // The live list is returned, so callers can change a control's tags before the
                    // next AssignControls.
                    return this.m_Tags;
                }
            }
        }
        #endregion

        #endregion


        #region class METHODS

        #region Assignements
        /// <summary>
        /// Assign Plc programm TagsList with control Tags list.
        /// </summary>
        /// <param name="aPlc"></param>
        public void AssignControls(PlcManager aPlc)
        {
            int iTag;
            TagList tags;
            WinPlcControlTag plcInfo;
            // Missing tags are cleared on every assignment, so the list only reflects the most
            // recent call.
            MissingTags.Clear();

            // For each Control in the UserControl collection,
            // build corresponding Tage list
            foreach (KeyValuePair<ValueUpdaterBase, UserTags> kvp in
                UIControlsCollection)
            {
                // Only this key's own tag names are looked up. A control with an empty tag list
                // receives a WinPlcControlTag whose ControlTags is null.
                tags = aPlc.TagDb.GetMatchingTags(kvp.Value.Tags, false);
                if (tags != null && tags.Count > 0)
                {
                    plcInfo = new WinPlcControlTag(aPlc, tags);
                }
                else
                {
                    // ControlTags is always null after this constructor, so the check below always
                    // passes and every requested tag of this control is logged and listed as
                    // missing.
                    plcInfo = new WinPlcControlTag(aPlc);
                    // if no tags exist, add them to the exception list
                    if (plcInfo.ControlTags == null)
                        #region ADD missing tags
                        // Log missing tags
                        for (iTag = 0; iTag < kvp.Value.Tags.Count; iTag++)
                        {
                            aPlc.Logger.Add("Missing tag = " +
                                kvp.Value.Tags[iTag]);

                            MissingTags.Add(kvp.Value.Tags[iTag]);
                        }
                        #endregion
                }

                // Plc Control? The key's type decides, since the attribute need not match it.
                if (kvp.Key is PlcValueUpdater)
                {
                    PlcValueUpdater plcKey = kvp.Key as PlcValueUpdater;

                    if (plcKey == null)
                    {
                        throw new DesignTagsException(
                            "IPlcControl cannot be null.");
                    }

                    // The control's Tag is replaced outright, so any value set there by other code
                    // is lost.
                    plcKey.PlcControl.Tag = plcInfo;
                }
                else // Standard WinForms Control
                {
                    WinValueUpdater winKey = kvp.Key as WinValueUpdater;

                    if (winKey == null)
                    {
                        throw new DesignTagsException(
                            "WinControl cannot be null.");
                    }

                    winKey.WinControl.Tag = plcInfo;
                }
            }
        }
        #endregion Assignements


        #region Remove Assignement
        /// <summary>
        /// Remove controls that are user defined.
        /// </summary>
        /// <param name="aPlc"></param>
        public void RemoveControls(PlcManager aPlc)
        {
            //Remove user tags from Plc Tagbase
            List<string> tags = GetUserTags();
            // GetUserTags returns null rather than an empty list when no controls are registered,
            // so RemoveUserTags must accept null.
            aPlc.RemoveUserTags(tags);

            //Remove values from UserContols
            foreach (KeyValuePair<ValueUpdaterBase, UserTags> kvp in
                UIControlsCollection)
            {
                // Plc Control? The key's type decides, since the attribute need not match it.
                if (kvp.Key is PlcValueUpdater)
                {
                    PlcValueUpdater plcKey = kvp.Key as PlcValueUpdater;

                    if (plcKey != null)
                    {
                        plcKey.PlcControl.Tag = null;
                    }
                }
                else // Standard WinForms Control
                {
                    WinValueUpdater winKey = kvp.Key as WinValueUpdater;

                    if (winKey != null)
                    {
                        winKey.WinControl.Tag = null;
                    }
                }
            }

            // The collection is emptied after the Tags are reset. Refresh and GetUserTags have
            // nothing to work on until controls are added again.
            UIControlsCollection.Clear();
        }
        #endregion

        /// <summary>
        /// Apply each of the assigned 
        /// <see cref="DesignTags.PlcControlFormatting"/>
        /// or <see cref="DesignTags.WinControlFormatting"/>
        /// methods to all Winforms controls.
        /// </summary>
        public void Refresh()
        {
            foreach (KeyValuePair<ValueUpdaterBase, UserTags> kvp in
                UIControlsCollection)
            {
                // Each key decides for itself how to update its control. A control whose Tag does
                // not hold a WinPlcControlTag is skipped by the key's Refresh.
                kvp.Key.Refresh();
            }
        }

        /// <summary>
        /// Get all the tags that were specified in designer.
        /// </summary>
        /// <returns></returns>
        public List<string> GetUserTags()
        {
            // Tags are concatenated as they stand, so a name shared by two controls appears twice.
            // The result is null, not empty, when there are no controls.
            if (UIControlsCollection != null &&
                UIControlsCollection.Count > 0)
            {
                var tags = new List<string>();
                foreach (KeyValuePair<ValueUpdaterBase, UserTags> kvp in
                    UIControlsCollection)
                {
                    tags.AddRange(kvp.Value.Tags);
                }
                return tags;
            }
            return null;
        }

        #endregion

    }
}
