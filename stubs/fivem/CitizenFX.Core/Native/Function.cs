// Stand-in for FiveM's CitizenFX.Core.Native Function and Hash (client and server builds): only the natives this project calls by hash.
using System;

namespace CitizenFX.Core.Native
{
    public enum Hash : ulong
    {
        SEND_NUI_MESSAGE = 0x78608ACB,
        SET_NUI_FOCUS = 0x5B98AE30,
        REGISTER_NUI_CALLBACK_TYPE = 0xCD03CDA9,
        SWITCH_OUT_PLAYER = 0xAAB3200ED59016BC,
        SWITCH_IN_PLAYER = 0xD8295AF639FD9CB8,
    }

    public static class Function
    {
        /// <summary>Calls a native by hash (those this project uses; any other is refused).</summary>
        public static void Call(Hash hash, params object[] arguments)
        {
            switch (hash)
            {
#if CLIENT
                case Hash.SEND_NUI_MESSAGE:
                    API.SendNuiMessage(Convert.ToString(arguments[0]));
                    return;
                case Hash.SET_NUI_FOCUS:
                    API.SetNuiFocus(Convert.ToBoolean(arguments[0]), Convert.ToBoolean(arguments[1]));
                    return;
                case Hash.REGISTER_NUI_CALLBACK_TYPE:
                    API.RegisterNuiCallbackType(Convert.ToString(arguments[0]));
                    return;
                case Hash.SWITCH_OUT_PLAYER:
                    API.SwitchOutPlayer(Convert.ToInt32(arguments[0]), Convert.ToInt32(arguments[1]), Convert.ToInt32(arguments[2]));
                    return;
                case Hash.SWITCH_IN_PLAYER:
                    API.SwitchInPlayer(Convert.ToInt32(arguments[0]));
                    return;
#endif
                default:
                    throw new NotSupportedException($"native 0x{(ulong)hash:X} is not part of the stand-in");
            }
        }
    }
}
