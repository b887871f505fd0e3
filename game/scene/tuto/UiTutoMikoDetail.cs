/*
 * Shows a read-only profile window for one shrine maiden picked from the tutorial list. onStart
 * reads the id from the 'selectMikoID' parcel and looks that entry up in the master shrine data.
 * It fills eight labels and a portrait sprite from the entry, then sets dialog depth, a
 * back-button guard and a black fade. The OK and Back handlers run whichever callback the opener
 * registered, then remove and destroy this scene object.
 */
using game.common;
using game.common.delivery;
using game.data;
using daltalor;
using System;
using UnityEngine;

namespace game.scene.tuto {

public class UiTutoMikoDetail : SceneBase<UiTutoMikoDetail>
{
	public static readonly SceneName moniker = (SceneName)"ui_tuto_miko_detail_win";
	protected override bool isRequireResident { get { return false; } }

	[SerializeField] GameObject CVParent_;
	[SerializeField] GameObject mikoNameParent_;
	[SerializeField] GameObject birthdayParent_;
	[SerializeField] GameObject heightParent_;
	[SerializeField] GameObject country1Parent_;
	[SerializeField] GameObject country2Parent_;
	[SerializeField] GameObject favoriteParent_;
	[SerializeField] GameObject dislikeParent_;
	[SerializeField] GameObject mikoImageParent_;

	System.Action callbackBack_;
	System.Action callbackOK_;

	int selectMikoId_;

	protected override void onStart(Parcels parcels)
	{
		// The key must match the one UiTutoMikoListScene.onMikoWakuButtonPressed adds. The id is
		// stored before init because setupWindow indexes the master shrine table with it.
		Parcel param = parcels.get("selectMikoID");
		selectMikoId_ = param.obtain<int>();

		init();
	}

	protected override void onUpdate() {
	}

	protected override void onLeave() {
	}

	public void onOkButtonPressed()
	{
		// Callbacks are optional. The list scene sets both right after opening the dialog, and
		// with none set the button only closes the window.
		if (callbackOK_ != null) {
			callbackOK_();
		}

		removeDestroySceneObject();
		destroySceneObject();
	}

	public void onBackButtonPressed()
	{
		if (callbackBack_ != null) {
			callbackBack_();
		}

		removeDestroySceneObject();
		destroySceneObject();
	}

	private void init()
	{
		setupWindow ();

		DialogDepthSetter depthSetter = new DialogDepthSetter();
		depthSetter.setup(ngui);

		createButtonGuarderToBack();
		createBlackFade();
	}

	private void setupWindow()
	{
		//巫女情報取得
		ShrineData shrineData = MasterParam.instance().GetMasterShrineData().shrine[selectMikoId_];

		//ボイス
		UILabel cvLabel = CVParent_.GetComponent<UILabel>();
		// Only the voice line gets a fixed prefix; the other labels show the master strings
		// unchanged.
		cvLabel.text = "CV:"+shrineData.cv;

		//名前
		UILabel nameLabel = mikoNameParent_.GetComponent<UILabel>();
		nameLabel.text = shrineData.mikoName;

		//誕生日
		UILabel birthdayLabel = birthdayParent_.GetComponent<UILabel>();
		birthdayLabel.text = shrineData.birthday;

		//身長
		UILabel heightLabel = heightParent_.GetComponent<UILabel>();
		heightLabel.text = shrineData.height;

		//国籍1
		UILabel country1Label = country1Parent_.GetComponent<UILabel>();
		country1Label.text = shrineData.countryA;

		//国籍2
		UILabel country2Label = country2Parent_.GetComponent<UILabel>();
		country2Label.text = shrineData.countryB;

		//好きなもの
		UILabel favoriteLabel = favoriteParent_.GetComponent<UILabel>();
		favoriteLabel.text = shrineData.favorite;

		//苦手なもの
		UILabel dislikeLabel = dislikeParent_.GetComponent<UILabel>();
		dislikeLabel.text = shrineData.dislike;

		//巫女写真
		setupMikoImage (shrineData);

	}

	private void setupMikoImage(ShrineData data){
		int realIdInt = data.realId;
		// The real id is zero-padded to four digits: realId 7 gives doll_0007_real, so the path
		// becomes textures/chara/doll_real/doll_0007_real.
		string mikoImageName ="doll_"+string.Format("{0:0000}", realIdInt)+"_real";
		string mikoImageFilename = "textures/chara/doll_real/"+mikoImageName;
		UI2DSprite mikoImgSprite = mikoImageParent_.GetComponent<UI2DSprite>();

		// The 1024 size and the fixed Rect are passed straight to createTexAndSprite, and the
		// sprite it returns replaces the one on the portrait widget.
		Sprite mikoImgSprt = createTexAndSprite(1024, mikoImageFilename, new Rect(339f, 213f, 684f, 779f));
		mikoImgSprite.sprite2D = mikoImgSprt;
	}

	public void setCallbackBack(System.Action callback)
	{
		// Called by the opener after openDialog has created this scene; a later call replaces the
		// earlier callback.
		callbackBack_ = callback;
	}

	public void setCallbackOK(System.Action callback)
	{
		callbackOK_ = callback;
	}
}
}
