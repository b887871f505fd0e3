/* Stand-in for the native sound library sdlib_android (SdSoundSystem_*), called by
   daltalor/SDSoundManager.cs through [DllImport]. It keeps the banks and sounds it is
   given and the values set on them, and plays nothing: a started sound is over at once. */
#include <stdlib.h>

typedef struct {
	int used;
} Bank;

typedef struct {
	int bank;
	int exists;
	int paused;
	float volume;
	float pitch;
	float panning;
} Sound;

static Bank *banks_ = NULL;
static int bankCount_ = 0;
static Sound *sounds_ = NULL;
static int soundCount_ = 0;

/* ids start at 1: 0 is the invalid id on the C# side */
static Bank *findBank(int id)
{
	if (id <= 0 || id > bankCount_ || !banks_[id - 1].used) return NULL;
	return &banks_[id - 1];
}

static Sound *findSound(int id)
{
	if (id <= 0 || id > soundCount_) return NULL;
	return &sounds_[id - 1];
}

static int addBank(void)
{
	Bank *b = realloc(banks_, sizeof(Bank) * (bankCount_ + 1));
	if (b == NULL) return 0;
	banks_ = b;
	banks_[bankCount_].used = 1;
	return ++bankCount_;
}

int SdSoundSystem_Create(const char *config)
{
	(void)config;
	return 0;
}

void SdSoundSystem_Release(void)
{
	free(banks_);
	free(sounds_);
	banks_ = NULL;
	sounds_ = NULL;
	bankCount_ = 0;
	soundCount_ = 0;
}

int SdSoundSystem_Suspend(void)
{
	return 0;
}

int SdSoundSystem_Resume(void)
{
	return 0;
}

void SdSoundSystem_StartTimerMSEC(int intervalTimeMSec, int priority)
{
	(void)intervalTimeMSec;
	(void)priority;
}

void SdSoundSystem_StartTimerVSYNC(int intervalTimeMSec, int priority)
{
	(void)intervalTimeMSec;
	(void)priority;
}

int SdSoundSystem_AddData(void *akbFilePath)
{
	if (akbFilePath == NULL) return 0;
	return addBank();
}

int SdSoundSystem_AddStreamDataFromPath(const char *scdpath)
{
	if (scdpath == NULL) return 0;
	return addBank();
}

int SdSoundSystem_AddStreamDataFromFile(const char *scdPath)
{
	if (scdPath == NULL) return 0;
	return addBank();
}

int SdSoundSystem_RemoveData(int bankID)
{
	Bank *b = findBank(bankID);
	int i;
	if (b == NULL) return -1;
	b->used = 0;
	for (i = 0; i < soundCount_; ++i) {
		if (sounds_[i].bank == bankID) sounds_[i].exists = 0;
	}
	return 0;
}

int SdSoundSystem_CreateSound(int bankID, int soundIndex)
{
	Sound *s;
	(void)soundIndex;
	if (findBank(bankID) == NULL) return 0;
	s = realloc(sounds_, sizeof(Sound) * (soundCount_ + 1));
	if (s == NULL) return 0;
	sounds_ = s;
	s = &sounds_[soundCount_];
	s->bank = bankID;
	s->exists = 1;
	s->paused = 0;
	s->volume = 1.0f;
	s->pitch = 1.0f;
	s->panning = 0.0f;
	return ++soundCount_;
}

int SdSoundSystem_SoundCtrl_Start(int soundID, int transTimeMSec)
{
	Sound *s = findSound(soundID);
	(void)transTimeMSec;
	if (s == NULL) return -1;
	/* nothing is played, so the sound is over as soon as it starts */
	s->exists = 0;
	return 0;
}

int SdSoundSystem_SoundCtrl_StartFadeIn(int soundID, int transTimeMSec, float initVolume, float targetVolume, int offsetTimeMSec)
{
	Sound *s = findSound(soundID);
	(void)transTimeMSec;
	(void)initVolume;
	(void)offsetTimeMSec;
	if (s == NULL) return -1;
	s->volume = targetVolume;
	s->exists = 0;
	return 0;
}

void SdSoundSystem_SoundCtrl_Stop(int soundID, int transTimeMSec)
{
	Sound *s = findSound(soundID);
	(void)transTimeMSec;
	if (s != NULL) s->exists = 0;
}

int SdSoundSystem_SoundCtrl_IsExist(int soundID)
{
	Sound *s = findSound(soundID);
	return (s != NULL && s->exists) ? 1 : 0;
}

int SdSoundSystem_SoundCtrl_IsPaused(int soundID)
{
	Sound *s = findSound(soundID);
	return (s != NULL && s->paused) ? 1 : 0;
}

void SdSoundSystem_SoundCtrl_SetPause(int soundID, int pauseOn, int transTimeMSec)
{
	Sound *s = findSound(soundID);
	(void)transTimeMSec;
	if (s != NULL) s->paused = pauseOn ? 1 : 0;
}

void SdSoundSystem_SoundCtrl_SetVolume(int soundID, float volume, int transTimeMSec)
{
	Sound *s = findSound(soundID);
	(void)transTimeMSec;
	if (s != NULL) s->volume = volume;
}

float SdSoundSystem_SoundCtrl_GetVolume(int soundID)
{
	Sound *s = findSound(soundID);
	return s != NULL ? s->volume : 0.0f;
}

void SdSoundSystem_SoundCtrl_SetPitch(int soundID, float pitch, int transTimeMSec)
{
	Sound *s = findSound(soundID);
	(void)transTimeMSec;
	if (s != NULL) s->pitch = pitch;
}

void SdSoundSystem_SoundCtrl_SetPanning(int soundID, float panning, int transTimeMSec)
{
	Sound *s = findSound(soundID);
	(void)transTimeMSec;
	if (s != NULL) s->panning = panning;
}

int SdSoundSystem_BankCtrl_IsLoop(int bankID, int soundID)
{
	/* the stand-in reads no sound data, so it knows of no loops */
	(void)bankID;
	(void)soundID;
	return 0;
}

int SdSoundSystem_SetAssetManagerFromJava(void *assetMgr)
{
	(void)assetMgr;
	return 0;
}
