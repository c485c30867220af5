/*
 * Holds a controller's settings and status as plain properties. Each setter returns early when the
 * value is unchanged, and OpenTime, CloseTime and RepeatCount clamp out-of-range input to limits
 * from SC10Product rather than rejecting it. No change notification is raised, so anything
 * displaying these values has to read them again after setting them.
 */
using Thorlabs.WPF.SC10.Common;

namespace Thorlabs.WPF.SC10.Model
{
    public class ControllerModel
    {
        private int _id;

        public int Id
        {
            get { return _id; }
            set
            {
                // Every setter in this class uses this equality guard; with no notification to
                // suppress, it only skips a redundant assignment.
                if (_id == value)
                {
                    return;
                }

                _id = value;
            }
        }

        private int _baudRate;

        public int BaudRate
        {
            get { return _baudRate; }
            set
            {
                if (_baudRate == value)
                {
                    return;
                }

                _baudRate = value;
            }
        }

        private int _mode;

        public int Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value)
                {
                    return;
                }

                _mode = value;
            }
        }

        private int _openTime;

        public int OpenTime
        {
            get { return _openTime; }
            set
            {
                // The equality test runs before clamping, so it compares the raw input against the
                // stored, already clamped value.
                if (_openTime == value)
                {
                    return;
                }

                // Clamps instead of throwing: a value below MinOpenCloseTime is stored as
                // MinOpenCloseTime and one above MaxOpenCloseTime as MaxOpenCloseTime, so the
                // getter can return a different number than was set.
                if (value < SC10Product.MinOpenCloseTime)
                {
                    _openTime = SC10Product.MinOpenCloseTime;
                    return;
                }
                if (value > SC10Product.MaxOpenCloseTime)
                {
                    _openTime = SC10Product.MaxOpenCloseTime;
                    return;
                }

                _openTime = value;
            }
        }

        private int _closeTime;

        public int CloseTime
        {
            get { return _closeTime; }
            set
            {
                if (_closeTime == value)
                {
                    return;
                }

                // Same clamping as OpenTime, using the same shared limits.
                if (value < SC10Product.MinOpenCloseTime)
                {
                    _closeTime = SC10Product.MinOpenCloseTime;
                    return;
                }
                if (value > SC10Product.MaxOpenCloseTime)
                {
                    _closeTime = SC10Product.MaxOpenCloseTime;
                    return;
                }

                _closeTime = value;
            }
        }

        private int _repeatCount;

        public int RepeatCount
        {
            get { return _repeatCount; }
            set
            {
                if (_repeatCount == value)
                {
                    return;
                }

                // Repeat count uses its own limits; for example, an input above MaxRepeatCount is
                // stored as MaxRepeatCount and the input itself is discarded.
                if (value < SC10Product.MinRepeatCount)
                {
                    _repeatCount = SC10Product.MinRepeatCount;
                    return;
                }
                if (value > SC10Product.MaxRepeatCount)
                {
                    _repeatCount = SC10Product.MaxRepeatCount;
                    return;
                }

                _repeatCount = value;
            }
        }

        private int _triggerMode;

        public int TriggerMode
        {
            get { return _triggerMode; }
            set
            {
                if (_triggerMode == value)
                {
                    return;
                }

                _triggerMode = value;
            }
        }

        private int _exTriggerMode;

        public int ExTriggerMode
        {
            get { return _exTriggerMode; }
            set
            {
                if (_exTriggerMode == value)
                {
                    return;
                }

                _exTriggerMode = value;
            }
        }

        /// <summary>
        /// The status flags below have no range checks; any bool is stored as given.
        /// </summary>
        private bool _isShutterClosed;

        public bool IsShutterClosed
        {
            get { return _isShutterClosed; }
            set
            {
                if (_isShutterClosed == value)
                {
                    return;
                }

                _isShutterClosed = value;
            }
        }

        private bool _isInterlockTripped;

        public bool IsInterlockTripped
        {
            get { return _isInterlockTripped; }
            set
            {
                if (_isInterlockTripped == value)
                {
                    return;
                }

                _isInterlockTripped = value;
            }
        }

        private bool _isStatusAlarm;

        public bool IsStatusAlarm
        {
            get { return _isStatusAlarm; }
            set
            {
                if (_isStatusAlarm == value)
                {
                    return;
                }

                _isStatusAlarm = value;
            }
        }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
            }
        }
    }
}
