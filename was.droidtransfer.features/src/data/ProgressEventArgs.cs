/*
 * Carries a status text and a progress value bounded by a target. Target is kept at least 1, and
 * Progress is clamped into 0..Target. The constructor and Update set Target first so a new
 * progress is not cut to the old target. Example: progress 150 with target 100 becomes 100.
 */
using System;

namespace was.droidtransfer.features.data
{
	public class ProgressEventArgs : EventArgs
    {
        private int _progress = 0;
        private int _target = 1;
        private string _status;


        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
            }
        }

        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value < 0 ? 0 : (value > _target ? _target : value);
            }
        }

        public int Target
        {
            get { return _target; }
            set
            {
                _target = value > 0 ? value : 1;
                _progress = Math.Min(_target, _progress);
            }
        }


        public ProgressEventArgs(string status = "", int progress = 0, int target = 1)
        {
            _status = status;
            Target = target;
            Progress = progress;
        }


        public void Update(string status, int progress, int target)
        {
            _status = status;
            Target = target;
            Progress = progress;
        }
    }
}
