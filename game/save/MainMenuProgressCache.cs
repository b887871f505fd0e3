/*
 * Keeps one main-menu progress record under key "p". The record is a dictionary holding an enemy
 * id under Tags.kEnemyId and a background id under Tags.kBackground, written by setProgress and
 * read back through progress.
 */
using System.Collections.Generic;
using game.common;

namespace game.save
{
public sealed class MainMenuProgressCache : Data<MainMenuProgressCache>
{
    private const string kFileName = "res/mmp";

    public static class Tags
    {
        public const string kEnemyId = "e";
        public const string kBackground = "b";
    }

    public MainMenuProgressCache() : base(kFileName)
    {
    }

    //敵のユニットのマスターデータid
    //"e" enemyId
    //背景ID
    //"b" backgroundId

    public Dictionary<string, object> progress
    {
        get { return get<Dictionary<string, object>>("p"); }
    }


    public void setProgress(int enemyId, int backgroundId)
    {
        // The old dictionary is emptied in place before a new one is stored, so a caller still
        // holding the earlier reference sees it empty. On a first run progress is null and the
        // clear is skipped.
        if (this.progress != null)
        {
            this.progress.Clear();
        }

        var dict = new Dictionary<string, object> { { Tags.kEnemyId, enemyId }, { Tags.kBackground, backgroundId }};
        set("p", dict);
    }
}
}
