// The part names SdlUtils' namespaces Structs and Enums by their last name (Structs.ResponseStruct, Enums.ActivityCategory).
global using Enums = SdlUtils.Enums;
global using Structs = SdlUtils.Structs;
