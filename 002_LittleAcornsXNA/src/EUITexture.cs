namespace LittleAcornsXNA
{
    public enum EUITexture
    {
        ButtonRect,
        ButtonRectLit,
        LevelSelectButtons,
        Logo,
        Icons,
        ProgressTree,
        AcornFill,
        SadFamily,
        AchievementPopup,
        Ray,
        Sparkle,
        MiniRays,
        IAPSwirl,
        SkipVideo,
        HelpButton,
        ShopButton,
        TapMe,
        SignpostGhost,
        BabySquirrel,
        Achievements,
        XBLTitleBar,
        UpgradeBackdrop,
        LeaderboardWorld,
        LeaderboardMe,
        LeaderboardFriends,
        BuyButton,
        XboxButtons,
        Chooser,
        HappyCouple,

        Count
    }
}
