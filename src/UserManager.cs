/*
 * Issues and checks login keys held in memory. Two static maps mirror each other, key to issue
 * time and user, and user to current key, so each user holds at most one key. createKey reuses,
 * replaces or sweeps entries, and checkKey spends a key from both maps.
 */
using System.Collections.Generic;
using ClassLibrary;
using System;

public class UserManager
{
    struct KeyData
    {
        public uint time_;
        public string user_name_;
        public KeyData(uint time, string user_name)
        {
            time_ = time;
            user_name_ = user_name;
        }
    };

    static Dictionary<string, KeyData> authentication_poll_ = new Dictionary<string, KeyData>();

    static Dictionary<string, string> user_key_ = new Dictionary<string, string>();

    static uint check_time_ = 0;

    const int start_check_size = 10000;
    /// <summary>
    /// Keys live 900 seconds; sweeps start only once 10000 keys are held and run at most every 300
    /// seconds.
    /// </summary>
    const int max_save_time = 15 * 60;
    const int check_space = 300;

    public static string createKey(string user_name)
    {
        uint time = getTime();
        if (user_key_.ContainsKey(user_name))
        {
            //超过保存时间的key不再给出, 换一个新的
            if (time - authentication_poll_[user_key_[user_name]].time_ <= max_save_time)
            {
                // A key issued at second 1000 is still returned at 1900, since 900 does not exceed
                // max_save_time, but at 1901 a new one is made.
                return user_key_[user_name];
            }
            authentication_poll_.Remove(user_key_[user_name]);
        }

        if (authentication_poll_.Count >= start_check_size && time - check_time_ > check_space)
        {
            var delete_keys = new List<string>();
            foreach (var it in authentication_poll_)
            {
                if (time - it.Value.time_ > max_save_time)
                {
                    delete_keys.Add(it.Key);
                }
            }

            foreach(var it in delete_keys)
            {
                user_key_.Remove(authentication_poll_[it].user_name_);
                authentication_poll_.Remove(it);
            }

            check_time_ = time;
        }

        // The key is the 32-character MD5 hex of Login_Sign filled with the name, the issue second
        // and the login key.
        string str = Global.HashToMD5Hex(string.Format(Config.Login_Sign, user_name, time, Config.Login_Key));
        authentication_poll_[str] = new KeyData(time, user_name); // -> keep login status
        user_key_[user_name] = str; // login one
        return str;
    }

    public static bool checkKey(string key)
    {
        if (authentication_poll_.ContainsKey(key))
        {
            //超过保存时间的key无效
            bool in_time = getTime() - authentication_poll_[key].time_ <= max_save_time;
            // The key is removed whether or not it was still in time, so each key passes at most
            // once.
            user_key_.Remove(authentication_poll_[key].user_name_);
            authentication_poll_.Remove(key);
            return in_time;
        }
        return false;
    }

    /// <summary>
    /// If the clock reads earlier than a stored time, the callers' unsigned subtraction wraps to a
    /// large number and the key counts as expired.
    /// </summary>
    public static uint getTime()
    {
        DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
        DateTime now = System.DateTime.Now;
        TimeSpan elapsedTime = now - startTime; //计算当前时间与格林威治时间的时间差 
        var time_in_seconds = (uint)Math.Round(elapsedTime.TotalSeconds, MidpointRounding.AwayFromZero);
        return time_in_seconds;
    }

};
