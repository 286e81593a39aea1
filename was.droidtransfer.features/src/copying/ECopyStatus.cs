/*
 * Outcomes of a copy operation; Ongoing is the zero default.
 */
namespace was.droidtransfer.features.copying;

public enum ECopyStatus
{
    Ongoing, OK, Fail, ErrorsDetected, Cancelled, TargetAlreadyContainedItem
};
