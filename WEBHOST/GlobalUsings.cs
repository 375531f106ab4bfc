// The program names SdlUtils' namespaces Structs and Enums by their last name (Structs.ResponseStruct, Enums.ShAppTypes).
global using Enums = SdlUtils.Enums;
global using Structs = SdlUtils.Structs;
