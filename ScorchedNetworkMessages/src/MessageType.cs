/*
 * Lists every message kind. Each is sent as its implicit ordinal cast to short, so
 * IncorrectGameVersion is 0, and inserting or reordering members changes the wire numbers for both
 * peers.
 */
namespace ScorchedNetworkMessages {
    public enum MessageType {
        IncorrectGameVersion,
        RequestGame,
        AvailableGame,
        PlayerJoined,
        GameInfoChanged,
        TerraformerSettingsChanged,
        PauseChanged,
        TankInfo,
        HeightMapRequested,
        InventoryRequested,
        ActiveShots,
        MineRequested,
        ChatMessage,
        PlayerReady,
        PlayerDisconnected,
        TankPositionChanged,
        DoneShopping,
        ShotFired,
        ShieldActivated,
        TankMoving,
        DamageDone,
    }
}
