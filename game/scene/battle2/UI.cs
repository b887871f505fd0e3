/*
 * Drives the battle's HP bars. The constructor wraps the player bar, a player recovery-preview
 * bar, three enemy bars with their preview sprites and a boss bar with its preview sprite in Gauge
 * and RangeGauge objects, and collapses each sprite to zero width. update pushes the player's rate
 * and either the boss's rate or each enemy's rate into the gauges, then advances them. Each
 * preview gauge is fed the animation state of its main gauge. The prospect methods show damage or
 * recovery previews by enabling a preview sprite and setting its range, and the clearProspection
 * overloads reset those previews.
 */
using System;
using System.Collections.Generic;
using game.common;
using game.character;
using game.common.ngui;
using UnityEngine;

namespace game.scene.battle2
{
		public class UI
		{
				private Battle system_;
				private Gauge playerHPGauge_;
				private Gauge playerHPProspectGauge_;
				private Gauge bossHPGauges_;
				private RangeGauge bossHPProspectGauges_;
				private List<Gauge> enemyHPGauges_;
				private List<RangeGauge> enemyHPProspectGauges_;
			
				public UI( Battle system )
				{
						system_ = system;

						// For every bar, the modifier's dimension width and UV width are set to
						// zero while origin and height are kept, so the sprite starts with no
						// visible width.
						playerHPGauge_ = new Gauge( inspector.playerHPBar, inspector.playerHPBar.width, 1.0f, 10.0f, false, false );
						UI2DSpriteModifier modifier = inspector.playerHPBar.GetComponent<UI2DSpriteModifier>( );
						Vector2 dimensions = modifier.dimensions;
						modifier.dimensions = new Vector2( 0.0f, dimensions.y );
						Rect uv = modifier.uv;
						modifier.uv = new Rect( uv.xMin, uv.yMin, 0.0f, uv.height );
				
						playerHPProspectGauge_ = new Gauge( inspector.playerHPProspectBar, inspector.playerHPProspectBar.width, 1.0f, 1.0f, false, false );
						modifier = inspector.playerHPProspectBar.GetComponent<UI2DSpriteModifier>( );
						dimensions = modifier.dimensions;
						modifier.dimensions = new Vector2( 0.0f, dimensions.y );
						uv = modifier.uv;
						modifier.uv = new Rect( uv.xMin, uv.yMin, 0.0f, uv.height );

						// Wrapping a three-element array gives lists that already hold three null
						// entries, so the indexer assignments below succeed; an empty List would
						// throw on them. Slot i pairs with inspector.enemyHpObjects[i] here and
						// with system_.enemies[i] in update.
						enemyHPGauges_ = new List<Gauge>( new Gauge[3] );
						enemyHPProspectGauges_ = new List<RangeGauge>( new RangeGauge[3] );
						for( int i=0; i<3; i++ ) {
							Transform transform = inspector.enemyHpObjects[i].transform;
							UI2DSprite sprite1 = transform.GetComponent<UI2DSprite>( );
							// The preview gauge drives the child named "nokori". FindChild returns
							// null when that child is missing, and calling GetComponent on null
							// then throws.
							UI2DSprite sprite2 = transform.FindChild( "nokori" ).GetComponent<UI2DSprite>( );
							enemyHPGauges_[i] = new Gauge( sprite1, sprite1.width, 3.0f, 10.0f, false, false );
							enemyHPProspectGauges_[i] = new RangeGauge( sprite2, sprite2.width, false );
							// All three rates start at 1.0; clearProspection passes the same first
							// two values when it resets a preview.
							enemyHPProspectGauges_[i].setRate( 1.0f, 1.0f, 1.0f );

							UI2DSpriteModifier modifier1 = sprite1.GetComponent<UI2DSpriteModifier>( );
							Vector2 dimensions1 = modifier1.dimensions;
							modifier1.dimensions = new Vector2( 0.0f, dimensions1.y );
							Rect uv1 = modifier1.uv;
							modifier1.uv = new Rect( uv1.xMin, uv1.yMin, 0.0f, uv1.height );
							
							UI2DSpriteModifier modifier2 = sprite2.GetComponent<UI2DSpriteModifier>( );
							Vector2 dimensions2 = modifier2.dimensions;
							modifier2.dimensions = new Vector2( 0.0f, dimensions2.y );

							Rect uv2 = modifier2.uv;
							modifier2.uv = new Rect( uv2.xMin, uv2.yMin, 0.0f, uv2.height );
						}

						GameObject obj = inspector.bossHpObject;
						UI2DSprite sprite3 = obj.transform.GetComponent<UI2DSprite>( );
						UI2DSprite sprite4 = obj.transform.FindChild( "nokori" ).GetComponent<UI2DSprite>( );
						bossHPGauges_ = new Gauge( sprite3, sprite3.width, 1.0f, 1.0f, false, false );
						bossHPProspectGauges_ = new RangeGauge( sprite4, sprite4.width, false );
						bossHPProspectGauges_.setRate( 1.0f, 1.0f, 1.0f );
						
						
						UI2DSpriteModifier modifier3 = sprite3.GetComponent<UI2DSpriteModifier>( );
						
						Vector2 dimensions3 = modifier3.dimensions;
						modifier3.dimensions = new Vector2( 0.0f, dimensions3.y );
						Rect uv3 = modifier3.uv;
						modifier3.uv = new Rect( uv3.xMin, uv3.yMin, 0.0f, uv3.height );
												
						UI2DSpriteModifier modifier4 = sprite4.GetComponent<UI2DSpriteModifier>( );
						
						Vector2 dimensions4 = modifier4.dimensions;
						modifier4.dimensions = new Vector2( 0.0f, dimensions4.y );
						
						Rect uv4 = modifier4.uv;
						modifier4.uv = new Rect( uv4.xMin, uv4.yMin, 0.0f, uv4.height );
				}
			
				/// <summary>
				/// Shorthand for the battle system's scene references, read on every access.
				/// </summary>
				private BattleUnityParameters inspector
				{
						get { return this.system_.inspector; }
				}

				public void update()
				{
						{
								// Sets the player gauge from the live HP rate, then refreshes the
								// number text, which reads back the gauge's rate rather than the
								// player's current HP.
								Gauge gauge1 = this.playerHPGauge;
								gauge1.setRate( this.system_.player.hp.rate );
								
								this.setPlayerHPNumber();
						}

						this.playerHPGauge_.update();
						this.playerHPProspectGauge_.update();
					
						// Boss battles track only system_.targetEnemy. A null target counts as
						// dead and drops the bar to 0. A present enemy whose isHpActive is false
						// leaves the previous rate in place.
						if( this.system_.isBossBattle ) {
								bool isDead = false;
								Enemy enemy = this.system_.targetEnemy;
								if( enemy != null ) {
										if( enemy.isHpActive ) {
												this.bossHPGauges_.setRate( enemy.hp.rate );
										}
								} else {
										this.bossHPGauges_.setRate( 0.0f );
										isDead = true;
								}
						
								this.bossHPGauges_.update();
								// The preview gauge receives the main gauge's isAnimating and
								// isUp, read after that gauge's own update this frame, together
								// with the dead flag.
								this.bossHPProspectGauges_.update( this.bossHPGauges_.isAnimating(), this.bossHPGauges_.isUp(), isDead );
						} else {						
								// Slot i follows system_.enemies[i], and a null entry is treated
								// as dead, the same way as a missing boss target.
								for( int i = 0; i < this.system_.enemies.Count; i ++ ) {
										//敵数を増やしたら配列を増やす
										bool isDead = false;
										Enemy enemy = this.system_.enemies[i];
										if( enemy != null ) {
												if( enemy.isHpActive ) {
														this.enemyHPGauges_[i].setRate( enemy.hp.rate );
												}
										} else {
												this.enemyHPGauges_[i].setRate( 0.0f );
												isDead = true;
										}

										this.enemyHPGauges_[i].update();
										this.enemyHPProspectGauges_[i].update( this.enemyHPGauges_[i].isAnimating(),
																			   this.enemyHPGauges_[i].isUp(), isDead );
								}
						}
				}

				public void setPlayerHPNumber( )
				{
						// Floors the HP taken from the gauge's rate: with max 200 and rate 0.337,
						// 67.4 floors to 67 and the text reads 67/200.
						float rate = this.playerHPGauge.rate;
						int current = Mathf.FloorToInt( this.system_.player.hp.max * rate );
						system_.inspector.playerHPCurrentFont.text = current.ToString() + "/" + system_.player.hp.max.ToString();
				}

				public void setPlayerMaxHPNumber( )
				{
						system_.inspector.playerHPMaxFont.text = system_.player.hp.max.ToString();
				}

				public Gauge playerHPGauge
				{
						get { return this.playerHPGauge_; }
				}

				public List< Gauge > enemyHPGauges
				{
						get { return this.enemyHPGauges_; }
				}

				public Gauge bossHPGauges
				{
						get { return this.bossHPGauges_; }
				}

				public List< RangeGauge > enemyHPProspectGauges
				{
						get { return this.enemyHPProspectGauges_; }
				}

				public RangeGauge bossHPProspectGauges
				{
						get { return this.bossHPProspectGauges_; }
				}
	
				// 敵パラメータを更新する
				public void updateEnemy( Enemy enemy )
				{
				
				}
	
				//	ダメージ予測
				public void prospectEnemyHP( Enemy enemy, int damage )
				{
						float currentHP = enemy.hp.current;
						// Remaining HP after the hit, floored at zero. With current 80, max 200
						// and damage 100 it gives 0, so the preview range is set to rates 0, 0.4
						// and 0.4.
						float afterDamageHP = Mathf.Max( 0, ( enemy.hp.current - damage ) );
			
						if( system_.isBossBattle ) {
								GameObject obj = inspector.bossHpObject;
								UI2DSprite sprite = obj.transform.FindChild( "nokori" ).GetComponent<UI2DSprite>( );
								sprite.GetComponent<UI2DSprite>( ).enabled = true;
								bossHPProspectGauges_.setRate( afterDamageHP / enemy.hp.max, currentHP / enemy.hp.max, ( float )enemy.hp.current / ( float )enemy.hp.max );
						} else {
								// IndexOf gives -1 for an enemy not in the list, and both guards
								// below skip it. The main gauge also receives setProgress with the
								// after-damage rate.
								int no = system_.enemies.IndexOf( enemy );
								if( no >= 0 && no < enemyHPProspectGauges_.Count ) {
										Transform transform = inspector.enemyHpObjects[no].transform;
										UI2DSprite sprite = transform.FindChild( "nokori" ).GetComponent<UI2DSprite>( );
										sprite.GetComponent<UI2DSprite>( ).enabled = true;
										enemyHPProspectGauges_[no].setRate( afterDamageHP / enemy.hp.max, currentHP / enemy.hp.max, ( float )enemy.hp.current / ( float )enemy.hp.max );
								}
								if( no >= 0 && no < enemyHPGauges_.Count ) {

										this.enemyHPGauges_[no].setProgress( afterDamageHP / enemy.hp.max );
								}
						}
						// Runs the full update so every gauge advances right after the preview is
						// set.
						update( );
				}
	
				// 回復量予測
				public void prospectPlayerHP( int recovery )
				{
						Player player = this.system_.player;
						// Not clamped here: current 150, max 200 and recovery 80 give 230/200 =
						// 1.15.
						float afterRecoveryRate = ( float )( player.hp.current + recovery ) / ( float )player.hp.max;
						playerHPProspectGauge_.setRateInstantly( afterRecoveryRate );
						playerHPProspectGauge_.update( );
						inspector.playerHPProspectBar.enabled = true;
				}
			
				/// 予測クリア
				public void clearProspection( Player player )
				{
						// Sets the player preview to zero at once; the bar's enabled flag is left
						// as prospectPlayerHP set it.
						this.playerHPProspectGauge_.setRateInstantly( 0.0f );
						playerHPProspectGauge_.update( );
				}

				public void clearProspection( Enemy enemy )
				{
						// Disables the "nokori" preview sprite and resets its range to 1, 1 and
						// the enemy's current HP rate. In non-boss battles, an enemy not found in
						// system_.enemies is ignored.
						if( system_.isBossBattle ) {
								GameObject obj = inspector.bossHpObject;
								UI2DSprite sprite = obj.transform.FindChild( "nokori" ).GetComponent<UI2DSprite>( );
								sprite.GetComponent<UI2DSprite>( ).enabled = false;
								bossHPProspectGauges_.setRate( 1.0f, 1.0f, ( float )enemy.hp.current / ( float )enemy.hp.max );
						} else { 
								int no = system_.enemies.IndexOf( enemy );
								if( no >= 0 && no < enemyHPProspectGauges_.Count ) {
										Transform transform = inspector.enemyHpObjects[no].transform;
										UI2DSprite sprite = transform.FindChild( "nokori" ).GetComponent<UI2DSprite>( );
										sprite.GetComponent<UI2DSprite>( ).enabled = false;
										enemyHPProspectGauges_[no].setRate( 1.0f, 1.0f, ( float )enemy.hp.current / ( float )enemy.hp.max );
								}
						}
				}
		}
}
