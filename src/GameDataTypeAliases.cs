// Other names under which callers use game-data types (nested enums and the save-data classes).
global using CurrencyCategoryEnum = CurrencyData.CurrencyCategoryEnum;
global using CurrencyCategory = CurrencyData.CurrencyCategoryEnum;
global using ItemCategory = CurrencyData.CurrencyCategoryEnum;
global using CylinderMapNodeType = MapNodeClass.MapNodeType;
global using MapNodeType = MapNodeClass.MapNodeType;
global using MAP_NODE_TYPE = MapNodeClass.MapNodeType;
global using MapPathType = MapNodeClass.MapPathType;
global using MapNodePathType = MapNodeClass.MapPathType;
global using MAP_PATH_TYPE = MapNodeClass.MapPathType;
global using PlayerData = WPPlayerData;
global using ResourceData = WPResourceData;
global using PlayerResourceData = WPResourceData;
global using posterUsageType = PosterUsageType;
