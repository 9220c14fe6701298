// Nested types that callers outside their declaring class use without qualification.
global using ScreenInfo = UIScreen.ScreenInfo;
global using PortraitShowStatus = MapCylinderController.PortraitShowStatus;
