/*
 * Describes a device file; Date converts DateUtc to local time but returns default(DateTime)
 * unchanged.
 */
using System;

namespace was.droidtransfer.features.data
{
	public interface IClientFile
	{
		public DateTime Date
		{
			get
			{
				DateTime date = DateUtc;

				return date == default ? default : DateUtc.ToLocalTime();
			}
		}

		long Id { get; }
		string DataPath { get; }
		bool IsInternal { get; }
		long Size { get; }
		DateTime DateUtc { get; }
		bool IsVideo { get; }
	}
}
