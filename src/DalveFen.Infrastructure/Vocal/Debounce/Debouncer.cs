/*
 * Filters a noisy boolean signal. The reported state changes only after the input has held a new
 * value across repeated Update calls for at least the interval, which defaults to 100 ms.
 */
using System;

namespace DalveFen.Infrastructure.Vocal.Debounce
{
    public class Debouncer
    {
        private readonly int _debounceIntervalInMilliseconds;
        private bool _currentState;
        private bool _lastState;
        private DateTime _lastTime;

        public Debouncer(int debounceIntervalInMilliseconds = 100)
        {
            _debounceIntervalInMilliseconds = debounceIntervalInMilliseconds;
            _currentState = false;
            _lastState = false;
            _lastTime = DateTime.Now;
        }

        /// <summary>
        /// Every change in input restarts the timer. With 100 ms, Update(true) at 0 ms returns
        /// false, and Update(true) again at 120 ms returns true.
        /// </summary>
        public bool Update(bool newState)
        {
            if (newState != _lastState)
            {
                _lastTime = DateTime.Now;
            }
            else if ((DateTime.Now - _lastTime).TotalMilliseconds >= _debounceIntervalInMilliseconds)
            {
                _currentState = newState;
            }

            _lastState = newState;
            return _currentState;
        }
    }
}
