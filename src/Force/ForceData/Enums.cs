namespace ForceData
{
    /// <summary>
    /// Kind of a component. An entity has seven slots and uses the value as the slot index, so every
    /// name used as a slot is 0..6; names that share a value share a slot. Entity and Empty only
    /// label a component.
    /// </summary>
    public enum ComponentType
    {
        Position = 0,
        POSITION = Position,
        Mover = Position,
        MOVER = Position,
        PhysicsMover = Position,
        CollisionSkin = 1,
        COLLISION = CollisionSkin,
        SCRIPT = 2,
        Audio = 3,
        ActionController = 4,
        Render = 5,
        RENDERER = Render,
        Render3D = Render,
        RENDER2D = Render,
        GenericVideo = Render,
        CameraTarget = 6,
        World = CameraTarget,
        Entity = 7,
        Empty = 8,
    }

    /// <summary>
    /// Actions sent to entities, components and scripts. RestartLevelScript's
    /// TowerEntitySpawnerRefresh is the PlayerDie that TowerActionScript handles.
    /// </summary>
    public enum ComponentAction
    {
        DoNothing,
        AddState,
        AddState1D,
        AddState2D,
        AddState3D,
        MoveForward,
        MoveBackward,
        MoveLeft,
        MoveRight,
        MoveBy,
        MoveTo,
        RotateTo,
        RotateBy,
        RotateRight,
        RotateLeft,
        RotateUp,
        RotateDown,
        MoverAdd,
        MoverFront,
        MoverBack,
        MoverRight,
        MoverLeft,
        MoverUp,
        MoverDown,
        PositionSet,
        PositionAdd,
        RotationPitchIncrease,
        RotationPitchDecrease,
        RotationRollIncrease,
        RotationRollDecrease,
        RotationSet,
        RotationAdd,
        MaxVelocitylimit,
        ABSOLUTE_MOVE,
        RELATIVE_SCALE,
        ABSOLUTE_SCALE,
        Play,
        Pause,
        Resume,
        ScaleByVector,
        ScaleBySet,
        MoveBySet,
        CameraMoveBy,
        CameraMoveTo,
        PlayCue,
        StopCategory,
        VideoPlay,
        VideoStop,
        VideoPause,
        VideoResume,
        VideoVolumeUp,
        VideoVolumeDown,
        VideoMute,
        VideoUnmute,
        REACTIVATE,
        LoadWorld,
        UnloadAssets,
        ExitGame,
        SetGlobalValue,
        PlayerDie,
        TowerEntitySpawnerRefresh = PlayerDie,
    }

    /// <summary>
    /// Events sent to entities, components and scripts. The start screen's button names are the
    /// InputHandler's pad events, and MenuEnter, Load and OnPlay are the OnActive that World.IsActive
    /// sends, Unload its OnDeactive.
    /// </summary>
    public enum ComponentEvent
    {
        OnActive,
        MenuEnter = OnActive,
        Load = OnActive,
        OnPlay = OnActive,
        OnDeactive,
        Unload = OnDeactive,
        Collision,
        VideoStarted,
        VideoFinished,
        LEFTTHUMBSTICK_UP,
        ButtonUPRelease = LEFTTHUMBSTICK_UP,
        LEFTTHUMBSTICK_DOWN,
        ButtonDOWNRelease = LEFTTHUMBSTICK_DOWN,
        LEFTTHUMBSTICK_LEFT,
        LEFTTHUMBSTICK_RIGHT,
        RIGHTTHUMBSTICK_UP,
        RIGHTTHUMBSTICK_DOWN,
        RIGHTTHUMBSTICK_LEFT,
        RIGHTTHUMBSTICK_RIGHT,
        BUTTON_A,
        ButtonPress = BUTTON_A,
        BUTTON_B,
        BUTTON_X,
        BUTTON_Y,
        SHOULDER_LEFT,
        SHOULDER_RIGHT,
        MENU_BACK,
        ButtonBACKRelease = MENU_BACK,
        MENU_START,
        ButtonSTARTRelease = MENU_START,
        ButtonAKeyRelease,
    }

    /// <summary>
    /// How a model is drawn. ContentManager records the effect names, Render3D draws on the short
    /// names: both name the same four modes.
    /// </summary>
    public enum Render3DModes
    {
        None,
        Error,
        BasicEffect,
        Basic = BasicEffect,
        Greyscale,
        AlphaTest = Greyscale,
        NormalMapping,
        NormalMap = NormalMapping,
        SkinnedEffect,
        Skinned = SkinnedEffect,
    }

    public enum InputModes
    {
        NORMAL,
        ONESHOT,
        DIRECT,
    }

    public enum CameraModes
    {
        Rigit,
        Elastic,
    }

    public enum CollisionSkinActions
    {
        None,
        InformScript,
        Both,
    }

    public enum PhysicsConstraintType
    {
        None,
        LimitX,
        LimitY,
        LimitZ,
    }

    public enum CollisionPrimitiveType
    {
        Box,
        Sphere,
        CustomModel,
    }

    public enum AnimationPlaybackType
    {
        Play,
        Loop,
        Specyfic,
    }

    public enum CustumLightType
    {
        Directional,
    }
}
