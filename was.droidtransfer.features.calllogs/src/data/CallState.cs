/*
 * Seven call outcomes: answered or missed for each direction, plus blocked, rejected and
 * voicemail.
 */
namespace was.droidtransfer.features.calllogs.data;

public enum CallState
{
    IncomingAnswered = 0,
    IncomingMissed = 1,
    OutgoingAnswered = 2,
    OutgoingMissed = 3,
    Blocked = 4,
    Rejected = 5,
    VoiceMail = 6
}
