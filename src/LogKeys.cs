/// <summary>
/// Holds event names as string constants, each the snake_case form of its field name, so callers
/// write LogKeys.GameOver instead of repeating a literal. The names cover purchases of ads, coins,
/// guns and offers, arcade and challenge runs, score and game over, button and menu presses, social
/// connect and disconnect, sharing, and a watched video. Because these are const, their values are
/// copied into the calling code at build time, so changing a string needs every user rebuilt.
/// </summary>
public class LogKeys
{
    public const string AdsBuyComplete = "ads_buy_complete";
    public const string ArcadeModeRun = "arcade_mode_run";
    public const string ChallengeModeRun = "challenge_mode_run";
    public const string CoinsAddPressed = "coins_add_pressed";
    public const string CoinsBuyComplete = "coins_buy_complete";
    public const string ConnectToFBPressed = "connect_to_fb_pressed";
    public const string ContinueComplete = "continue_complete";
    public const string CupBtnPressed = "cup_btn_pressed";
    public const string DisconnectFBPressed = "disconnect_fb_pressed";
    public const string FreeGiftPressed = "free_gift_pressed";
    public const string GameOver = "game_over";
    public const string GameScore = "game_score";
    public const string GunBuyComplete = "gun_buy_complete";
    public const string GunPlay = "gun_play";
    public const string GunsShopPressed = "guns_shop_pressed";
    public const string HowToPlayPressed = "how_to_play_pressed";
    public const string NotificationsOffPressed = "notifications_off_pressed";
    public const string NotificationsOnPressed = "notifications_on_pressed";
    public const string OfferBuyComplete = "offer_buy_complete";
    public const string ReviewPressed = "review_pressed";
    public const string SettingsBtnPressed = "settings_btn_pressed";
    public const string SharingComplete = "sharing_complete";
    public const string SharingPressed = "sharing_pressed";
    public const string WatchedVideo = "watched_video";
}
