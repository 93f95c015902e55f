// Stand-in for FiveM's CitizenFX.Core enums (client and server builds): GTA V's ids for controls, vehicle classes and colours, blips, markers, animation flags.
using System;

namespace CitizenFX.Core
{
    /// <summary>GTA V control ids (the game's INPUT_* list) that the resources name.</summary>
    public enum Control
    {
        Context = 51,
    }

    public enum VehicleClass
    {
        Compacts = 0,
        Sedans = 1,
        SUVs = 2,
        Coupes = 3,
        Muscle = 4,
        SportsClassics = 5,
        Sports = 6,
        Super = 7,
        Motorcycles = 8,
        OffRoad = 9,
        Industrial = 10,
        Utility = 11,
        Vans = 12,
        Cycles = 13,
        Boats = 14,
        Helicopters = 15,
        Planes = 16,
        Service = 17,
        Emergency = 18,
        Military = 19,
        Commercial = 20,
        Trains = 21,
    }

    /// <summary>GTA V vehicle colour ids.</summary>
    public enum VehicleColor
    {
        MetallicBlack = 0,
        MetallicSilver = 4,
        MetallicRed = 27,
        MetallicOrange = 38,
        MetallicYellow = 88,
        MetallicGreen = 53,
        MetallicBlue = 64,
        MetallicWhite = 111,
        MatteBlack = 12,
        MatteWhite = 131,
    }

    public enum BlipColor
    {
        White = 0,
        Red = 1,
        Green = 2,
        Blue = 3,
    }

    public enum BlipSprite
    {
        Safehouse = 40,
        SafehouseForSale = 350,
    }

    public enum MarkerType
    {
        VerticalCylinder = 1,
    }

    [Flags]
    public enum AnimationFlags
    {
        None = 0,
    }
}
