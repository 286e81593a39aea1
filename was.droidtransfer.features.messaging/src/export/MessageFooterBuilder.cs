/*
 * Builds footer text for message exports from MessagingExportOptions as lines joined by
 * Environment.NewLine. FooterStyle picks the layout: None gives an empty string, Extended adds
 * device details, and other styles use one of two shorter layouts depending on whether a device
 * model is known. Format only changes the wording of the product line.
 */
using System;
using was.droidtransfer.features.export;
using was.droidtransfer.features.messaging.data;
using was.android.communication.client;
using was.droidtransfer.features.data;

namespace was.droidtransfer.features.messaging.export
{
    internal static class MessageFooterBuilder
    {
        #region Messages
        public static string BuildFooter(MessagingExportOptions options)
        {
            // Return early if footer is disabled
            if (options.FooterStyle == MessageFooterStyle.None)
            {
                return string.Empty;
            }

            string copyrightDeclaration = @"m";
            // FormatProductName inserts a space at each lower-to-upper case boundary, e.g.
            // "DroidTool" becomes "Droid Tool"; a blank name returns the fallback unchanged.
            string productName = MessagingExportOptions.FormatProductName(AppDomain.CurrentDomain.FriendlyName,
                "FreeDroidSMS");
            
            // For "Droid Tool" in Extended style, text-like formats give "Droid Tool
            // <ApplicationVersionString> for droidtool™" and HTML/PDF give "Powered by droidtool™
            // for Droid Tool <ApplicationVersionString>"; other styles omit the version.
            string productAndVersion;
            // Conditionally add version info based on footer style and export format
            if (options.Format != MessagingExportFormat.HTML && options.Format != MessagingExportFormat.PDF)
            {
                // For TEXT/XLSX/CSV: Full version info in Extended style
                productAndVersion = $"{productName}" +
                                    (options.FooterStyle == MessageFooterStyle.Extended ? @" " + options.ApplicationVersionString : string.Empty) +
                                    $" for {productName.ToLower().Replace(@" ", "")}" +
                                    "\u2122";
            }
            else
            {
                // For PDF/HTML: Abbreviated "Powered by" format
                productAndVersion = $"Powered by {productName.ToLower().Replace(@" ", "")}\u2122 for {productName}" +
                                    (options.FooterStyle == MessageFooterStyle.Extended ? @" " + options.ApplicationVersionString : string.Empty);
            }
            var now = DateTime.Now;
            var date = now.ToShortDateString();
            // Both forms use the 12-hour clock from local time; only Extended adds the AM/PM
            // designator.
            var time = options.FooterStyle == MessageFooterStyle.Extended
                ? $"{now:hh:mm tt}"
                : $"{now:hh:mm}";

            string template;
            object[] values;
            if (options.FooterStyle == MessageFooterStyle.Extended)
            {
                // Extended: Include device model and serial number
                string deviceDetails;
                // Example: model "ModelX" and serial "A10" give "ModelX (AlΘ)"; an empty model
                // gives "SN: (AlΘ)", and an empty serial leaves only the model or "SN:".
                if (options.DeviceModel.Length != 0)
                {
                    deviceDetails = $"{options.DeviceModel}";
                }
                else
                {
                    deviceDetails = @"SN:";
                }

                if (options.DeviceSerialNumber.Length > 0)
                {
                    deviceDetails += " " + string.Format(@"({0})", FormatSerialNumber(options.DeviceSerialNumber));
                }

                template = "{4}" + Environment.NewLine +
                           "{1}" + Environment.NewLine +
                           "{2} {3}" + Environment.NewLine +
                           "{0}";
                values = new object[] { copyrightDeclaration, deviceDetails, date, time, productAndVersion };
            }
            else if (options.DeviceModel.Length == 0)
            {
                // Medium: Date and time only, no device info
                template = "{1}" + Environment.NewLine +
                           "{2} {3}" + Environment.NewLine +
                           "{0}";
                values = new object[] { copyrightDeclaration, productAndVersion, date, time };
            }
            else
            {
                // Medium: Device model and time, no date or serial number
                template = "{2}" + Environment.NewLine +
                           "{1} {4}" + Environment.NewLine +
                           "{0}";
                // The template uses indices 0, 1, 2 and 4, so date (3) is supplied but not
                // printed.
                values = new object[] { copyrightDeclaration, options.DeviceModel, productAndVersion, date, time };
            }

            return string.Format(template, values);
        }

        private static string FormatSerialNumber(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return string.Empty;
            return (s.Replace(@"0", "Θ")
                .Replace(@"O", "Θ")
                .Replace(@"Ο", "Θ")
                .Replace(@"8", "Β")
                .Replace(@"1", "l")
                .Replace(@"I", "l")
                .Replace(@"Ι", "l")
                .Replace(@" ", @" "));
        }
        #endregion
    }
}
