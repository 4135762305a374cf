using System;
using System.Collections;
using System.Collections.Generic;

using SecPlayerPrefs;

using UnityEngine;

namespace ELBELIA.TimeManagerSingleton
{
    public class TimeManager : Singleton<TimeManager>
    {
        public event Action<TimeManager> OnTimeManagerUpdated;
        public event Action<int> OnTMServerForSeasonsUpdated;

        private const int MAX_TIME_DIFFERENCE_SD = 120;//try to extend timestamp if user change device's time
        private const float SERVER_TIMEOUT = 1.5f;//more then SERVER_TIMEOUT updating stamps using regular time

        private const string kDeviceTime = "kdt";
        private const string kDeviceTimestamp = "kdts";
        private const string kServerTimestamp = "ksts";
        private const string kServerAddress = "https://time.example/cgi-bin/time1.cgi";

        private int _deviceTimeValidationLevel;//0 - "unreliable" , 1 - "reliable", 2 - "very reliable"
        private bool _serverTimeIsValid;
        private bool _timeManagerUpdated;
        private int _deviceTime;
        private int _serverTime;
        private List<KeyValuePair<string, int>> _delayedResetKeys;

        private void Awake()
        {
            _delayedResetKeys = new List<KeyValuePair<string, int>>();
        }

        public void UpdateNow()
        {
            UpdateTimeManager();
        }

        //Wheuther time manager is udpated and ready to give actual time
        public bool IsReady()
        {
            return _timeManagerUpdated;
        }

        /*
         - keyWithID - некоторый ключ по которому сохраняем время для функции ниже, например даной ключ: "lastOpenTime"+userId
         */

        /// <summary>
        /// Determines whheter or not stored timestamp for key exists
        /// </summary>
        /// <param name="key">Key.</param>
        public bool HasKey(string key)
        {
            return SecurePlayerPrefs.HasKey(GetKeyForDeviceTimeStamp(key));
        }

        /// <summary>
        /// Removes timestamp for a given key if any. Useful when you have some premptive state rendering relied on time, e.g.: User is locked for X hours after X actions, wheel is not available until X action - in these cases you remove keys from timemanger so user will be able to use this functionality
        /// </summary>
        /// <param name="key">Key.</param>
        public void RemoveKey(string key)
        {
            SecurePlayerPrefs.DeleteKey(GetKeyForDeviceTimeStamp(key));
            SecurePlayerPrefs.DeleteKey(GetKeyForServerTimeStamp(key));
        }

        /// <summary>
        /// Records and saves time for a key for furher use.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="timeCorrection">Time correction, e.g.: if you want that a day has passed in future you specify 24h*60m*60s as time correction</param>
        public void ResetTimeStampForKey(string key, int timeCorrection = 0)
        {
            if (_timeManagerUpdated)
            {
                int deviceCurTime = TimeIntervalSince1970();
                SecurePlayerPrefs.SetInt(GetKeyForDeviceTimeStamp(key), deviceCurTime + timeCorrection);
                if (_serverTimeIsValid)
                {
                    int serverCurTime = _serverTime + (deviceCurTime - _deviceTime);
                    SecurePlayerPrefs.SetInt(GetKeyForServerTimeStamp(key), serverCurTime + timeCorrection);
                }
                else
                {
                    SecurePlayerPrefs.SetInt(GetKeyForServerTimeStamp(key), deviceCurTime + timeCorrection);
                }
            }
            else
            {
                _delayedResetKeys.Add(new KeyValuePair<string, int>(key, timeCorrection));
            }

            SecurePlayerPrefs.Save();
        }

        /// <summary>
        /// Returns time in seconds elapsed since the last call to ‘ResetTimeStampForKey()’ for given key
        /// </summary>
        /// <returns>The time for key.</returns>
        /// <param name="key">Key.</param>
        public int ElapsedTimeForKey(string key)
        {
            if (_timeManagerUpdated)
            {
                if (SecurePlayerPrefs.HasKey(GetKeyForDeviceTimeStamp(key)))
                {
                    int deviceCurTime = TimeIntervalSince1970();
                    int deviceTimeStamp = SecurePlayerPrefs.GetInt(GetKeyForDeviceTimeStamp(key));
                    int devDelta = deviceCurTime - deviceTimeStamp;

                    if (_deviceTimeValidationLevel == 2 && devDelta > 0)
                    {//the easiest case - time manager tranks device time
                        return devDelta;
                    }

                    if (_serverTimeIsValid && SecurePlayerPrefs.GetInt(GetKeyForServerTimeStamp(key)) != 0)
                    {//try to count using server time obtained
                        int serverCurTime = this._serverTime + (deviceCurTime - _deviceTime);
                        int serverTimeStamp = SecurePlayerPrefs.GetInt(GetKeyForServerTimeStamp(key));
                        int servDelta = serverCurTime - serverTimeStamp;

                        if (servDelta > 0)
                        {
                            return servDelta;
                        }
                    }

                    if (_deviceTimeValidationLevel == 1 && devDelta > 0)
                    {
                        return devDelta;
                    }

                    return devDelta;
                }
                else
                {
                    return TimeIntervalSince1970();
                }
            }

            return -1;
        }

        /// <summary>
        /// Fires the time with given time interval, e.g. how much time left to fire certain time interval , something for offline income which will be triggered after given time
        /// </summary>
        /// <returns>The time with time interval.</returns>
        /// <param name="timeInterval">Time interval.</param>
        /// <param name="key">Key.</param>
        public int FireTimeWithTimeInterval(int timeInterval, string key)
        {
            int curInterval = this.ElapsedTimeForKey(key);

            if (curInterval < 0)
            {
                return timeInterval - curInterval;
            }

            if (curInterval >= timeInterval)
            {
                return 0;
            }

            return timeInterval - curInterval;
        }

        /// <summary>
        /// Gives difference between recorded date and current date in seconds
        /// </summary>
        /// <returns>The difference time.</returns>
        /// <param name="dateToCheck">Date to check.</param>
        public int GetDifferenceTime(DateTime dateToCheck)
        {
            int unixGivenTime = UnixTimeStamp(dateToCheck);
            int deviceCurTime = TimeIntervalSince1970();
            int serverCurTime = (_serverTimeIsValid ? this._serverTime : _deviceTime) + (deviceCurTime - _deviceTime);

            return unixGivenTime - serverCurTime;
        }

        #region Private Methods

        void UpdateTimeManager()
        {
            this._timeManagerUpdated = false;
            this._serverTimeIsValid = false;
            this._deviceTimeValidationLevel = 0;
            this.ReadServerTime();
            Invoke("OnServerTimeout", TimeManager.SERVER_TIMEOUT);
        }

        void ReadServerTime()
        {
            StartCoroutine(GetServerTime());
        }

        public bool serverTimeReady = false;
        public int serverTimeResult = 0;
        private bool _waitingForTimeGet = false;
        private bool _waitingForSeasonsTimeGet = false;

        public int serverTime = 0;

        IEnumerator GetServerTime()
        {
            Log.Green("TM: Asking server for UTC time");

            using var www = new WWW(kServerAddress);
            _waitingForTimeGet = true;

            while (!www.isDone && _waitingForTimeGet)
            {
                yield return new WaitForSeconds(.1f);
            }

            if (_waitingForTimeGet)
            {
                ParseAndSaveServerTime(www.text);
            }
            else
            {
                Log.Green("TM: Server timed out, using regular time");
            }
        }

        void ParseAndSaveServerTime(string timeString)
        {
            if (!int.TryParse(timeString, out serverTimeResult))
            {
                Log.Green("TM: Error parsing server time, another try sheduled");
                // Tries go on only until the timeout has started the manager on device time.
                if (!_timeManagerUpdated) ReadServerTime();
            }
            else
            {
                this.serverTimeReady = true;
                Log.Green("TM: Parsed server time: " + serverTimeResult.ToString());

                CancelInvoke("OnServerTimeout");
                this.InitTimeManagerWithServerTimeValue(serverTimeResult);
            }
        }

        void InitTimeManagerWithServerTimeValue(int serverTimeStamp)
        {
            if (this._timeManagerUpdated)
                return;

            if (serverTimeStamp != -1)
            {
                Log.Green("TM: Using server time");
            }

            _timeManagerUpdated = true;

            _deviceTime = TimeIntervalSince1970();
            int delta = _deviceTime - SecurePlayerPrefs.GetInt(TimeManager.kDeviceTime);
            if (delta > 0)
            {//device time has not been changed if delta less then 0
                this._deviceTimeValidationLevel = 1;
            }
            SecurePlayerPrefs.SetInt(TimeManager.kDeviceTime, _deviceTime);

            if (serverTimeStamp != -1)
            {
                _serverTimeIsValid = true;
                _serverTime = serverTimeStamp;
                if (Mathf.Abs(_serverTime - _deviceTime) < TimeManager.MAX_TIME_DIFFERENCE_SD)
                {
                    this._deviceTimeValidationLevel = 2;
                }
            }

            for (int i = 0; i < _delayedResetKeys.Count; i++)
            {
                var keyToUpdate = _delayedResetKeys[i];
                this.ResetTimeStampForKey(keyToUpdate.Key, keyToUpdate.Value);
            }
            this._delayedResetKeys.Clear();

            SecurePlayerPrefs.Save();

            Log.Green("TM: Notify delegates");
            if (OnTimeManagerUpdated != null)
            {
                OnTimeManagerUpdated(this);
            }
        }

        /// <summary>
        /// Raises the server timeout event. If server time is not reachable we use device timestamp instead
        /// </summary>
        void OnServerTimeout()
        {
            _waitingForTimeGet = false;
            this.InitTimeManagerWithServerTimeValue(-1);
        }

        private int timeTries = 0;

        public void ReadServerTimeForSeasons()
        {
            StartCoroutine(GetServerTimeForSeasons());
        }

        IEnumerator GetServerTimeForSeasons()
        {
            Log.Green("TM: Asking server for UTC time");

            using var www = new WWW(kServerAddress);
            _waitingForSeasonsTimeGet = true;

            while (!www.isDone && _waitingForSeasonsTimeGet)
            {
                yield return new WaitForSeconds(.1f);
            }

            if (_waitingForSeasonsTimeGet)
            {
                ParseAndSaveServerTimeForSeasons(www.text);
            }
            else
            {
                Log.Green("TM: Server timed out, using regular time");
            }
        }

        void ParseAndSaveServerTimeForSeasons(string timeString)
        {
            timeTries++;

            if (!int.TryParse(timeString, out serverTimeResult))
            {
                if (timeTries < 5)
                    ReadServerTimeForSeasons();
                else
                {
                    if (OnTMServerForSeasonsUpdated != null)
                        OnTMServerForSeasonsUpdated(TimeIntervalSince1970());
                    timeTries = 0;
                }
            }
            else
            {
                timeTries = 0;

                if (OnTMServerForSeasonsUpdated != null)
                    OnTMServerForSeasonsUpdated(serverTimeResult);

                CancelInvoke("OnServerTimeout");
                this.InitTimeManagerWithServerTimeValue(serverTimeResult);
            }
        }

        /// <summary>
        /// Отдает реальное время полученное с серевра (timestamp в секундах unix)
        /// </summary>
        /// <returns>The time.</returns>
        public int GetTime()
        {
            if (!this._timeManagerUpdated)
                return -1;

            if (this._serverTimeIsValid && this._serverTime > 0)
                return this._serverTime + (this.TimeIntervalSince1970() - _deviceTime);

            int curTime = this.TimeIntervalSince1970();

            if (_deviceTimeValidationLevel == 2 && curTime > 0)
            {//the easiest case - time manager tranks device time
                return curTime;
            }

            if (_deviceTimeValidationLevel == 1 && curTime > 0)
            {
                return curTime;
            }

            return curTime;
        }

        int UnixTimeStamp(DateTime timeToConvert)
        {
            TimeSpan timeSpan = timeToConvert.Subtract(new DateTime(1970, 1, 1));
            double timestampSeconds = timeSpan.TotalSeconds;
            return Convert.ToInt32(timestampSeconds);
        }

        int TimeIntervalSince1970()
        {
            return UnixTimeStamp(DateTime.UtcNow);
        }

        #endregion

        #region Keys

        private string GetKeyForDeviceTimeStamp(string key)
        {
            return kDeviceTimestamp + key;
        }

        private string GetKeyForServerTimeStamp(string key)
        {
            return kServerTimestamp + key;
        }

        #endregion
    }
}
