// NotEditor.Debug (under `using Pritevo.Utility;`) and MasterDataManager.X name namespaces: make them reachable everywhere.
global using NotEditor = Pritevo.Utility.NotEditor;
global using MasterDataManager = Pritevo.MasterDataManager;
