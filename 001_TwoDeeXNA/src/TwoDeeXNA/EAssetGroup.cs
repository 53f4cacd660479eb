/*
 * Asset groups; Count sizes CAssetManager's per-group ContentManager array, one manager per group.
 */
using Microsoft.Xna.Framework.Content;

namespace TwoDeeXNA
{
	public enum EAssetGroup
	{
		Permanent = 0,
		Loading,
		Level,
		HUD,
		Transitions,
		FrontEnd,
		FrontEndTemp,
        FrontEndBackdropOne,
        FrontEndBackdropTwo,
        Player,
        Enemy,
        Cutscene,
        Music,
        SFX,
    	Count
	};
};
