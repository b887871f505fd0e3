/*
 * Debug scene that exercises asset bundle loading and the game's web API. On start it loads the
 * save data and runs a coroutine that loads two asset bundles from memory and logs their contents
 * and timings. The coroutine then builds a sprite from an animation asset in the second bundle and
 * swaps its texture. Each button handler makes a new WebAPI, binds a game.net.api wrapper to it,
 * makes one call on the wrapper and only then connects, mostly through connectAndLog. basicWebTest
 * does the same from strings in a WebAPITestParameter, choosing class and method by reflection and
 * parsing arguments with toParameter.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.net;
using game.save;
using System.Reflection;

namespace game.scene.debug
{
    /// <summary>
    /// Holds the class, method and argument text for one reflective call in basicWebTest;
    /// parameter_ uses the type:value,type:value form that toParameter reads.
    /// </summary>
    public class WebAPITestParameter : MonoBehaviour
    {
        [SerializeField] private string clazz_ = null;
        [SerializeField] private string method_ = null;
        [SerializeField] private string parameter_ = null;

        public string clazz { get { return clazz_; } }
        public string method { get { return method_; } }
        public string parameter { get { return parameter_; } }
    }

    public class WebAPITest : SceneBase<WebAPITest>
    {
        public static readonly SceneName moniker = "webAPITest";

		override protected bool isRequireResident { get { return false; } }
        [SerializeField] private TextAsset commonBundles_ = null;
        [SerializeField] private TextAsset assetbundles_ = null;
        [SerializeField] private Texture2D dollTexture_ = null;
        [SerializeField] private string assetname_ = null;

        override protected void onStart(Parcels parcels)
        {
            // Save data is loaded before the coroutine starts and before any handler, such as
            // onCreateuserPressed, writes to it and saves.
            ISingleton<SaveData>.instance().load();
            StartCoroutine(test());
        }

        /// <summary>
        /// Each yield on a create or load request waits for it to finish before the next step. The
        /// Time.time logs bracket the LoadAll pass and the asynchronous load.
        /// </summary>
        private System.Collections.IEnumerator test()
        {
            // Common
            yield return AssetBundle.CreateFromMemory(commonBundles_.bytes);

            // The common bundle above is waited on, but its request is not kept; only the second
            // bundle's request is used for lookups.
            Debug.Log("Start:" + Time.time);
            var request = AssetBundle.CreateFromMemory(assetbundles_.bytes);
            yield return request;
            // The asset sought is named after the TextAsset holding the bundle bytes, and Contains
            // is logged to show whether the bundle holds an asset of that name.
            var assetname = assetbundles_.name;

            Debug.Log("Load:" + assetname);
            Debug.Log("Is Contain:" + request.assetBundle.Contains(assetname));

            // Logs every asset in the bundle, and adds name, width and height for textures.
            foreach (var o in request.assetBundle.LoadAll())
            {
                Debug.Log(o);

                var t = o as Texture2D;
                if (t != null)
                    Debug.Log("tex:" + t.name + "/" + t.width + "/" + t.height);
            }

            Debug.Log("End CreateFromMemory:" + Time.time);

            Debug.Log("LoadAsync:" + Time.time);
            var a = request.assetBundle.LoadAsync(assetname, typeof(SsAnimation));
            yield return a;
            Debug.Log("EndAsync:" + Time.time);
           
            var sprite = SsSprite.CreateGameObject("test").GetComponent<SsSprite>();
            // The as cast yields null if the loaded asset is not an SsAnimation.
            sprite.Animation = a.asset as SsAnimation;

            // Each material of each image gets the shader the running player finds under the same
            // name; null material slots are skipped.
            foreach (var i in sprite._animation.ImageList)
            {
                foreach (var m in i.materials)
                {
                    if (m != null)
                        m.shader = Shader.Find(m.shader.name);
                }
            }

            // TextureHolder is built before swap is called on its instance. The swap is keyed by
            // the sprite's object name, which CreateGameObject set to test.
            TextureHolder.build();
            TextureHolder.instance().swap(sprite.name, dollTexture_);

            setupMaterial(sprite);
        }

        override protected void onUpdate()
        {
        }

        override protected void onLeave()
        {
        }

        /// <summary>
        /// Every handler below keeps one order: the wrapper call first, then connect on the same
        /// WebAPI instance. A new WebAPI is made on each press.
        /// </summary>
        public void onPingPressed()
        {
            var api = new WebAPI();
            var apitest = new game.net.api.APITest(api);

            apitest.ping("ping");

            connectAndLog(api);
        }

        public void onCreateuserPressed()
        {
            var api = new WebAPI();
            var user = new game.net.api.User(api);

            string name = "テスト";
            // createUser returns the nonce it sent. The success callback compares it with the
            // nonce in the reply and, on a mismatch, logs a warning and returns without touching
            // save data.
            var sentNonce = user.createUser(new game.net.api.User.CreateUserParameter(name, "PC"));

            // Uses its own callbacks instead of connectAndLog because a successful reply must be
            // written to save data; no progress callback is passed.
            api.connect(Constant.Net.kAPIURL, null, (code, result, raw) =>
            {
                Debug.Log(code + "/" + WebAPI.dump(result));
                if (code == 200)
                {
                    // The createUser section of the reply supplies nonce and unique. unique and
                    // the chosen name are stored and saved only when the code is 200 and the nonce
                    // matches.
                    var r = user.result("createUser");
                    var nonce = r["nonce"] as string;
                    if (nonce != sentNonce)
                    {
                        Debug.LogWarning("Nonceが違う");
                        return;
                    }

                    ISingleton<SaveData>.instance().unique = r["unique"] as string;
                    ISingleton<SaveData>.instance().name = name;
                    ISingleton<SaveData>.instance().save();
                }
            }, (code, error, result) =>
            {
                Debug.LogError(code + ":" + error);
                if (result != null) Debug.LogError(WebAPI.dump(result));
            });
        }

        public void onLoginPressed()
        {
            var api = new WebAPI();
            var user = new game.net.api.User(api);

            user.login(string.Empty);

            connectAndLog(api);
        }

        public void onGetEnergy()
        {
            var api = new WebAPI();
            var user = new game.net.api.User(api);

            user.getEnergy();

            connectAndLog(api);
        }

        public void onUseEnergy()
        {
            var api = new WebAPI();
            var user = new game.net.api.User(api);

            // Amounts such as 2 here and 100 below are fixed test values, sent as they are.
            user.useEnergy(2);

            connectAndLog(api);
        }

        public void onGetMoney()
        {
            var api = new WebAPI();
            var user = new game.net.api.User(api);

            user.getMoney();

            connectAndLog(api);
        }

        public void onAddMoney()
        {
            var api = new WebAPI();
            var user = new game.net.api.User(api);

            user.addMoney(100);

            connectAndLog(api);
        }

        public void onUseMoney()
        {
            var api = new WebAPI();
            var user = new game.net.api.User(api);

            user.useMoney(100);

            connectAndLog(api);
        }

        public void onGetExperience()
        {
            var api = new WebAPI();
            var user = new game.net.api.User(api);

            user.getExperience();

            connectAndLog(api);
        }

        public void onAddExperience()
        {
            var api = new WebAPI();
            var user = new game.net.api.User(api);

            user.addExperience(100);

            connectAndLog(api);
        }

        public void onGetSelectedDeckId()
        {
            var api = new WebAPI();
            var user = new game.net.api.User(api);

            user.getSelectedDeckId();

            connectAndLog(api);
        }

        public void onSetSelectedDeckId()
        {
            var api = new WebAPI();
            var user = new game.net.api.User(api);

            user.setSelectedDeckId(2);

            connectAndLog(api);
        }

        public void onGetWeaponList()
        {
            var api = new WebAPI();
            var weapon = new game.net.api.Weapon(api);

            weapon.getList();

            // Logs like connectAndLog but without a progress callback, and joins code and error
            // with a slash.
            api.connect(Constant.Net.kAPIURL, null, (code, result, raw) =>
            {
                Debug.Log(code + "/" + WebAPI.dump(result));
            }, (code, error, result) =>
            {
                Debug.LogError(code + "/" + error);
                if (result != null) Debug.LogError(WebAPI.dump(result));
            });
        }

        public void onAddWepon()
        {
            var api = new WebAPI();
            var weapon = new game.net.api.Weapon(api);

            var sendData = new game.character.Weapon(1);
            weapon.add(sendData);

            connectAndLog(api);
        }

        public void onRemoveWeapon()
        {
            var api = new WebAPI();
            var weapon = new game.net.api.Weapon(api);

            weapon.remove(1);

            connectAndLog(api);
        }

        public void onChangeFavoriteWeapon()
        {
            var api = new WebAPI();
            var weapon = new game.net.api.Weapon(api);

            weapon.changeFavorite(1, true);

            connectAndLog(api);
        }

        public void onGetUnitList()
        {
            var api = new WebAPI();
            var unit = new game.net.api.Unit(api);

            unit.getList();

            connectAndLog(api);
        }

        public void onAddUnit()
        {
            var api = new WebAPI();
            var unit = new game.net.api.Unit(api);

            var sendData = new game.character.Kajitama(1);
            unit.add(sendData);

            connectAndLog(api);
        }

        public void onRemoveUnit()
        {
            var api = new WebAPI();
            var unit = new game.net.api.Unit(api);

            unit.remove(1, "WebAPI", "テスト");

            connectAndLog(api);
        }

        public void onChangeFavoriteUnit()
        {
            var api = new WebAPI();
            var unit = new game.net.api.Unit(api);

            unit.changeFavorite(1, true);

            connectAndLog(api);
        }

        public void onEquipWeapon()
        {
            var api = new WebAPI();
            var unit = new game.net.api.Unit(api);

            unit.equipWeapon(1,1);

            connectAndLog(api);
        }

        public void onGetItemList()
        {
            var api = new WebAPI();
            var item = new game.net.api.Item(api);
            
            item.getList();

            connectAndLog(api);
        }

        public void onAddItem()
        {
            var api = new WebAPI();
            var item = new game.net.api.Item(api);

            item.add(1, 2);

            connectAndLog(api);
        }

        public void onUseItem()
        {
            var api = new WebAPI();
            var item = new game.net.api.Item(api);

            item.use(1, 1, "理由");

            connectAndLog(api);
        }

        public void onGetDefine()
        {
            var api = new WebAPI();
            var define = new game.net.api.Define(api);

            // Each category name is sent with 0; Dictionary.Add throws on a duplicate key, so each
            // name may appear only once.
            var dic = new Dictionary<string, int>();
            dic.Add("Weapons", 0);
            dic.Add("Units", 0);
            dic.Add("Enemies", 0);
            dic.Add("ActiveSkills", 0);
            dic.Add("PassiveSkills", 0);
            dic.Add("SpecialBlows", 0);
            dic.Add("EnemyAIs", 0);
            dic.Add("EnemysParts", 0);
            dic.Add("Items", 0);

            define.get(dic);

            connectAndLog(api);
        }

        public void onGetExperienceTable()
        {
            var api = new WebAPI();
            var define = new game.net.api.Define(api);

            define.getExperienceTable(0);

            connectAndLog(api);
        }

        public void onDoNormalGacha()
        {
            var api = new WebAPI();
            var gacha = new game.net.api.Gacha(api);

            gacha.doGacha("nance", 10);

            connectAndLog(api);
        }

        public void onGetDecks()
        {
            var api = new WebAPI();
            var deck = new game.net.api.Deck(api);

            deck.getDecks();

            connectAndLog(api);
        }

        public void onAddDeck()
        {
            var api = new WebAPI();
            var deck = new game.net.api.Deck(api);

            deck.addDeck(1, 2, 3, 4, 5, 0);

            connectAndLog(api);
        }

        public void onSetDeck()
        {
            var api = new WebAPI();
            var deck = new game.net.api.Deck(api);

            deck.setDeck(0, 5,4,3,2,1, 0);

            connectAndLog(api);
        }

        /// <summary>
        /// Connects api to Constant.Net.kAPIURL through three callbacks. Progress and success are
        /// logged, success as code/dump. A failure is logged as code:error, followed by the dump on
        /// a new line only when a result came back.
        /// </summary>
        void connectAndLog(WebAPI api)
        {
            api.connect(Constant.Net.kAPIURL, (progress) =>
            {
                Debug.Log("Connecting:" + progress);
            }, (code, result, raw) =>
            {
                Debug.Log(code + "/" + WebAPI.dump(result));
            }, (code, error, result) =>
            {
                System.Text.StringBuilder s = new System.Text.StringBuilder();
                s.Append(code);
                s.Append(":");
                s.Append(error);
                if (result != null)
                {
                    s.Append("\n");
                    s.Append(WebAPI.dump(result));
                }
                Debug.LogError(s.ToString());
            });
        }

        /// <summary>
        /// Builds the wrapper named by parameter.clazz around a new WebAPI, invokes the named
        /// method with the parsed arguments, logs the call and then connects. Invoke needs the
        /// argument count and types to match the method; a null from toParameter fits a method with
        /// no parameters.
        /// </summary>
        public void basicWebTest(WebAPITestParameter parameter)
        {
            var api = new WebAPI();

            var instance = newInstance(parameter.clazz, api);
            // GetMethod finds a public method by name alone: it returns null for an unknown name
            // and throws AmbiguousMatchException when the name is overloaded.
            var method = instance.GetType().GetMethod(parameter.method);
            method.Invoke(instance, toParameter(parameter.parameter));

            UnityEngine.Debug.Log("WebAPI:" + parameter.clazz + "#" + parameter.method + "\n" + parameter.parameter);

            connectAndLog(api);
        }

        /// <summary>
        /// The class name is resolved under game.net.api, and the type must have a public
        /// constructor taking a WebAPI. Type.GetType returns null for an unknown name, after which
        /// CreateInstance throws.
        /// </summary>
        static object newInstance(string clazz, WebAPI api)
        {
            var type = System.Type.GetType("game.net.api." + clazz);
            return System.Activator.CreateInstance(type, api);
        }

        /// <summary>
        /// Parses text such as int:5,string:abc into an object array: int entries become Int32 and
        /// any other type tag keeps the raw string. Empty or null text yields null. TryParse leaves
        /// 0 for an unreadable number, so int:x gives 0. Each part needs a colon or kv[1] throws,
        /// and any text after a second colon is dropped.
        /// </summary>
        static object[] toParameter(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            
            var result = new System.Collections.Generic.List<System.Object>();

            // An escaped comma \, is swapped for three backslashes so Split(',') keeps it inside
            // one value, then swapped back. For example, string:a\,b,int:3 splits into
            // string:a\\\b and int:3, giving the values a,b and 3.
            string escaped = text.Replace("\\,", "\\\\\\");
            System.Array.ForEach(escaped.Split(','), o =>
            {
                var kv = o.Split(':');
                kv[1] = kv[1].Replace("\\\\\\", ",");

                if (kv[0] == "int")
                {
                    int x;
                    int.TryParse(kv[1], out x);
                    result.Add(x);
                }
                else
                {
                    result.Add(kv[1]);
                }
            });

            return result.ToArray();
        }
    }
}
