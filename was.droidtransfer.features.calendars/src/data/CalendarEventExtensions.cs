using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;

namespace was.droidtransfer.features.calendars.data
{
    internal static class CalendarEventExtensions
    {
        /// <summary>
        /// A shallow copy: scalar fields and every collection entry except attendees are shared
        /// with the original, not duplicated.
        /// </summary>
        public static CalendarEvent CloneEvent(this CalendarEvent originalEvent)
        {
            if (originalEvent is null)
            {
                throw new ArgumentNullException(nameof(originalEvent));
            }

            // Manually clone the properties of the CalendarEvent object.
            var newEvent = new CalendarEvent
            {
                Uid = originalEvent.Uid,
                Summary = originalEvent.Summary,
                Description = originalEvent.Description,
                Location = originalEvent.Location,
                Start = originalEvent.Start,
                End = originalEvent.End,
                Status = originalEvent.Status,
                Transparency = originalEvent.Transparency,
                Url = originalEvent.Url,
                Organizer = originalEvent.Organizer,
                Priority = originalEvent.Priority,
                Class = originalEvent.Class,
                Created = originalEvent.Created,
                LastModified = originalEvent.LastModified,
                Sequence = originalEvent.Sequence,
            };

            // Duration is copied only when there is no end, so the copy never has both an end and
            // a duration.
            if (originalEvent.DtEnd == null)
            {
                newEvent.Duration = originalEvent.Duration;
            }

            // Clone the list of attendees.
            foreach (var attendee in originalEvent.Attendees)
            {
                // Attendees get new objects holding only the address; their other parameters are
                // not carried over.
                if (attendee.Value is not null)
                {
                    newEvent.Attendees.Add(new Attendee(attendee.Value));
                }
            }

            // Clone the list of alarms.
            foreach (var alarm in originalEvent.Alarms)
            {
                // Alarms, rules, comments, statuses and children are the same instances, so
                // changing them on the copy changes the original too.
                newEvent.Alarms.Add(alarm);
            }

            // Clone the list of recurrence rules.
            foreach (var rule in originalEvent.RecurrenceRules)
            {
                newEvent.RecurrenceRules.Add(rule);
            }

            // Clone any additional properties.
            var namesSetAbove = newEvent.Properties.Select(p => p.Name).ToHashSet();
            foreach (var property in originalEvent.Properties)
            {
                // Properties already set by the initializer or the loops above are skipped, so
                // the copy does not hold them twice; a repeated other one keeps all its copies.
                if (!namesSetAbove.Contains(property.Name))
                {
                    newEvent.AddProperty(property);
                }
            }

            // Clone any comments.
            foreach (var comment in originalEvent.Comments)
            {
                newEvent.Comments.Add(comment);
            }

            // Clone any request statuses.
            foreach (var status in originalEvent.RequestStatuses)
            {
                newEvent.RequestStatuses.Add(status);
            }

            // Clone any child objects.
            foreach (var child in originalEvent.Children)
            {
                // Only children that are calendar components are copied; anything else is dropped.
                if (child is CalendarComponent component)
                {
                    newEvent.Children.Add(component);
                }
            }

            return newEvent;
        }
    }
}
