/*
 * Adds a damageEnemy overload that passes null as its third argument.
 */
using game.character;

namespace game.scene.battle2 {
	public partial class Battle : game.common.SceneBase<Battle> {

		/**
		 * 敵へのダメージ処理 (攻撃者なし: パーツにはダメージを与えない)
		 */
		public void damageEnemy(Enemy enemy, int damage)
		{
			damageEnemy(enemy, damage, null);
		}
	}
}
