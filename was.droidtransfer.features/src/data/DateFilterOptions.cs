/*
 * Holds an optional date range. IsInRange accepts every date when both bounds are null and
 * otherwise checks inclusively; with only one bound set, the lifted comparison with null is false,
 * so no date matches.
 */
using System;

namespace was.droidtransfer.features.data
{
	public class DateFilterOptions
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public bool HasRange => StartDate != null && EndDate != null;

        public DateFilterOptions()
        {
        }

        public DateFilterOptions(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public bool IsInRange(DateTime date)
        {
            if (StartDate == null && EndDate == null)
            {
                return true;
            }

            return date >= StartDate && date <= EndDate;
        }
    }
}
