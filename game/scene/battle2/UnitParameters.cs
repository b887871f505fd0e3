/*
 * Holds the battle's enemy and player stat blocks as two serializable arrays on a Unity component,
 * so they can be filled in the inspector. Other battle code reads or replaces them through the two
 * public properties. Those properties hand out and store the backing arrays directly, with no
 * checks, so every caller shares the same array instances.
 */
using UnityEngine;

namespace game.scene.battle2
{
    public class UnitParameters : MonoBehaviour
    {
        #region EnemyParameter
        [System.Serializable]
        public class EnemyParameter {
			public int id;
            public string name;
            public int lv;
			public int maxHp;
			public int currentHp;
			public int attack;
			public int speed;
			public int heal;
			public game.character.WeaponCategory zokusei;
			/// <summary>
			/// Every EnemyParameter built with new starts with three zeroed slots here, and an
			/// assigned or serialized array replaces them.
			/// </summary>
			public int[] parts = new int[3];
		}
        #endregion

        #region PlayerParameter
        [System.Serializable]
        public class PlayerParameter {
			public int id;
			public int hp;
            public string name;
            public int lv;
            public int attack;
			public int speed;
            public int heal;
            public game.character.WeaponCategory zokusei;
		}
        #endregion

        #region EnemyParameterFields
        [SerializeField]
        EnemyParameter[] enemyParamters_;
        public EnemyParameter[] enemyParamters
        {
            get
            {
                return enemyParamters_;
            }
            set
            {
                enemyParamters_ = value;
            }
        }
        #endregion

        #region PlayerParameterFields
        [SerializeField]
        PlayerParameter[] playerParamters_;
        public PlayerParameter[] playerParamters
        {
            get
            {
                return playerParamters_;
            }
            set
            {
                playerParamters_ = value;
            }
        }
        #endregion

    }
}
