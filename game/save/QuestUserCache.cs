/*
 * Keeps a list of user entries under key "u", each a dictionary holding an id ("i") and a time
 * ("t"). addUser appends an entry and saves. updateUser keeps only the entries whose time is later
 * than ServerTime.current, then stores and saves the result.
 */
using System.Collections.Generic;
using game.common;
using game.net;
using System;

namespace game.save
{
public sealed class QuestUserCache : Data<QuestUserCache>
{
    private const string kFileName = "res/qus";

    public static class Tags
    {
        public const string kId = "i";
        public const string kTime = "t";
    }


    public QuestUserCache() : base(kFileName)
    {
    }

    public Dictionary<string, object>[] users
    {
        get { return this.get<Dictionary<string, object>[]>("u"); }
    }

    public void addUser(string id, long time)
    {
        // The stored array is copied into a list and rebuilt as a new array, because arrays cannot
        // grow. Each read of users calls get again.
        List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
        if (this.users != null)
        {
            for (int i = 0; i < this.users.Length; ++i)
            {
                list.Add(this.users[i]);
            }
        }

        Dictionary<string, object> user = new Dictionary<string, object>
        {
            { Tags.kId, id },
            { Tags.kTime, time }
        };

        list.Add(user);
        this.set("u", list.ToArray());
        this.save();
    }

    public void updateUser()
    {
        // With no stored array, nothing is written or saved.
        if (this.users != null)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, System.Object> one in this.users)
            {
                // Unboxing to long needs the time to have been stored as a long, as addUser does.
                // Example: time 5000 with current 3000 gives a delta of 2000, so the entry is
                // kept; with current 5000 the delta is 0 and it is dropped.
                long milliseconds = (long)one[Tags.kTime];
                long epochTick = ServerTime.current;
                long deltaTime = milliseconds - epochTick;

                //残り時間あり
                if (deltaTime > 0)
                {
                    list.Add(one);
                }
            }

            this.set("u", list.ToArray());
            this.save();
        }
    }
}
}
