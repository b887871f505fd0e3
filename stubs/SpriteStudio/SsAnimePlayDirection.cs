// Stand-in for SpriteStudio's play direction of an animation.
public enum SsAnimePlayDirection
{
	Forward,
	Reverse,
}
