/*
 * Runs an activation step as a page that swaps between two child controls and reports the outcome
 * to its owner. Loading the markup assigns both control fields through Connect, and the
 * constructor then subscribes to their events. A successful activation raises OnActivationComplete
 * with true, and a deactivation raises it with false. When an old code is entered, the activation
 * control is collapsed and the prior-code control is shown. That control's return request reverses
 * the swap.
 */
using global::was.droidtransfer.features;
using global::System.CodeDom.Compiler;
using global::System.Diagnostics;
using global::WinRT;
using global::Microsoft.UI.Dispatching;
using global::Microsoft.UI.Xaml;
using global::Microsoft.UI.Xaml.Controls;
using global::Microsoft.UI.Xaml.Markup;
using global::Microsoft.UI.Xaml.Media;
using global::Microsoft.UI.Xaml.Navigation;
using global::System;
using global::System.Runtime.CompilerServices;
using global::System.Runtime.InteropServices;
using global::ABI.System.Collections;
using global::ABI.System.ComponentModel;
using global::ABI.Microsoft.UI.Composition;
using global::ABI.Microsoft.UI.Xaml.Shapes;

namespace was.droidtransfer.features
{
    /// <summary>
    /// The exposed-type attribute links this page to ActivationPageExposedTypeDetails, whose
    /// interface list is used when the page is handed across the WinRT boundary.
    /// </summary>
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IUIElementOverrides")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.was_droidtransfer_featuresVtableClasses.ActivationPageExposedTypeDetails))]
    public sealed class ActivationPage : global::Microsoft.UI.Xaml.Controls.Page, IActivatablePage, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        /// <summary>
        /// Carries true after a successful activation and false after a deactivation, with this
        /// page as the sender.
        /// </summary>
        public event global::System.EventHandler<bool> OnActivationComplete;

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        private global::was.winui.dna.ui.ActivationUserControl _ActivationControl;
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        private global::was.droidtransfer.features.controls.PriorActivationCodeEnteredControl _PriorActivationCodeEnteredControl;

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        private bool _contentLoaded;

        public ActivationPage()
        {
            // This must come first because the two control fields are only assigned when loading
            // the markup calls Connect, so subscribing earlier would dereference null fields.
            InitializeComponent();
            _ActivationControl.OnActivatedSuccessfully += new global::System.EventHandler(ActivationControl_OnActivatedSuccessfully);
            _ActivationControl.OnDeactivation += new global::System.EventHandler(ActivationControl_OnDeactivation);
            _ActivationControl.OnCloseRegistration += new global::System.EventHandler(ActivationControl_OnCloseRegistration);
            _ActivationControl.OnOldActivationCodeEntered += new global::System.EventHandler(ActivationControl_OnOldActivationCodeEntered);
            _PriorActivationCodeEnteredControl.GoBackToActivationRequested += new global::System.EventHandler(PriorActivationCodeEnteredControl_OnReturn);
        }

        private void ActivationControl_OnCloseRegistration(object sender, global::System.EventArgs e)
        {
        }

        private void ActivationControl_OnDeactivation(object sender, global::System.EventArgs e)
        {
            OnActivationComplete?.Invoke(this, false);
        }

        private void ActivationControl_OnActivatedSuccessfully(object sender, global::System.EventArgs e)
        {
            OnActivationComplete?.Invoke(this, true);
        }

        /// <summary>
        /// Blocks the calling thread for 300 ms, then hides the activation control and shows the
        /// prior-code control in its place.
        /// </summary>
        private void ActivationControl_OnOldActivationCodeEntered(object sender, global::System.EventArgs e)
        {
            global::System.Threading.Thread.Sleep(300);
            _ActivationControl.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
            _PriorActivationCodeEnteredControl.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
        }

        /// <summary>
        /// Undoes the swap made for an old code, so each of these two handlers leaves one control
        /// collapsed and the other visible.
        /// </summary>
        private void PriorActivationCodeEnteredControl_OnReturn(object sender, global::System.EventArgs e)
        {
            _PriorActivationCodeEnteredControl.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
            _ActivationControl.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
        }

        /// <summary>
        /// The _contentLoaded guard means the markup is loaded at most once per instance, and any
        /// later call returns at once. The resource location comes from a lookup in
        /// ResourceStrings.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri(global::ResourceStrings.cxg(11184));
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocater, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            // Ids 2 and 3 bind the two child control fields, and any other id is ignored.
            switch(connectionId)
            {
            case 2:
                {
                    this._ActivationControl = global::WinRT.CastExtensions.As<global::was.winui.dna.ui.ActivationUserControl>(target);
                }
                break;
            case 3:
                {
                    this._PriorActivationCodeEnteredControl = global::WinRT.CastExtensions.As<global::was.droidtransfer.features.controls.PriorActivationCodeEnteredControl>(target);
                }
                break;
            default:
                break;
            }
            // The flag is set here as well, so that a later InitializeComponent call does nothing
            // once any element has been connected.
            this._contentLoaded = true;
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            // No element on this page uses a binding connector, so null is returned whatever the
            // id.
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue;
        }
    }
}
