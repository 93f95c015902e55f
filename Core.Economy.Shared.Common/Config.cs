/*
 * Holds the economy module's shared static data: a fixed table of world positions where banking
 * can be used, and groups of constant text about accounts, cash and prompts. The static
 * constructor fills EconomyLocations once, before the first access to any static member of Config.
 * Each entry pairs a LocationId with X, Y and Z coordinates, a T value and two flags, IsATM and
 * displaysBlip. The nested Strings structs hold only const strings. They are reached by type path,
 * such as Config.Strings.ERRORS.TRANSFER_FAIL, and each use is copied into the calling code at
 * compile time.
 */
namespace Core.Economy.Shared.Common
{
    /// <summary>
    /// Being a static class, Config cannot be instantiated, and every member is static. All code in
    /// the process therefore shares one copy of EconomyLocations.
    /// </summary>
    public static class Config
    {
        /**
         * Economy Locations
         */
        public static EconomyLocation[] EconomyLocations;
        /// <summary>
        /// The runtime runs this type initializer once, before EconomyLocations or any other static
        /// member is first used, and it blocks other threads until it finishes. If it threw, every
        /// later access to Config would raise a TypeInitializationException, so the table must stay
        /// a plain literal with no failing work. EconomyLocations is not readonly, so any
        /// assignment to it elsewhere replaces the table for every reader at once.
        /// </summary>
        static Config()
        {
            // The declared length of 116 must equal the number of initializers, or the code will
            // not compile. Adding a location means raising the length, and the new entry would
            // take LocationId 117. Ids run from 1 to 116 in order, so index i holds LocationId i +
            // 1. For example, EconomyLocations[0] is LocationId 1 at (-113.39, 6469.93, 31.63),
            // and index 115 is LocationId 116. A lookup that subtracts one from an id only holds
            // while this ordering is kept. T and IsATM vary independently: ids 15, 16 and 18 have
            // T 1 with IsATM true, while 53 to 58 have T 2 with IsATM false.
            EconomyLocations = new EconomyLocation[116]
            {
                new EconomyLocation {LocationId = 1, X = -113.39f, Y = 6469.93f, Z = 31.63f, T = 1, IsATM = false, displaysBlip = true},
                new EconomyLocation {LocationId = 2, X = -95.02f, Y = 6456.69f, Z = 31.46f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 3, X = -96.98f, Y = 6455.04f, Z = 31.46f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 4, X = 174.4f, Y = 6637.71f, Z = 31.57f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 5, X = 155.37f, Y = 6642.4f, Z = 31.62f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 6, X = 1735.4f, Y = 6410.97f, Z = 35.04f, T = 0, IsATM = true, displaysBlip = true},

                new EconomyLocation {LocationId = 7, X = -283.45f, Y = 6225.91f, Z = 31.49f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 8, X = -387.1f, Y = 6045.79f, Z = 31.5f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 9, X = -133.72f, Y = 6366.06f, Z = 31.48f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 10, X = 1702.76f, Y = 4933.09f, Z = 42.06f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 11, X = 1687.75f, Y = 4815.86f, Z = 42.01f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 12, X = 1967.97f, Y = 3743.95f, Z = 32.34f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 13, X = 540.3f, Y = 2670.58f, Z = 42.16f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 14, X = 1174.93f, Y = 2706.58f, Z = 38.09f, T = 1, IsATM = false, displaysBlip = true},
                new EconomyLocation {LocationId = 15, X = 1172.39f, Y = 2702.12f, Z = 38.17f, T = 1, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 16, X = 1171.37f, Y = 2702.08f, Z = 38.18f, T = 1, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 17, X = -1091.17f, Y = 2708.14f, Z = 18.97f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 18, X = -3240.68f, Y = 996.81f, Z = 12.52f, T = 1, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 19, X = -3240.78f, Y = 1008.73f, Z = 12.83f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 20, X = -3144.09f, Y = 1127.36f, Z = 20.86f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 21, X = -3044.06f, Y = 595.08f, Z = 7.74f, T = 2, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 22, X = -3041.22f, Y = 593.05f, Z = 7.91f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 23, X = -2975.48f, Y = 380.27f, Z = 15f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 24, X = -2963.24f, Y = 482.91f, Z = 15.7f, T = 1, IsATM = false, displaysBlip = true},
                new EconomyLocation {LocationId = 25, X = -2956.82f, Y = 487.68f, Z = 15.46f, T = 1, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 26, X = -2959.03f, Y = 487.73f, Z = 15.46f, T = 1, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 27, X = -2294.78f, Y = 358.4f, Z = 174.6f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 28, X = -2294.05f, Y = 356.72f, Z = 174.6f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 29, X = -2293.27f, Y = 354.95f, Z = 174.6f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 30, X = -1826.75f, Y = 785.27f, Z = 138.29f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 31, X = 2559.28f, Y = 350.83f, Z = 108.62f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 32, X = 2557.86f, Y = 389.65f, Z = 108.62f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 33, X = 2565.21f, Y = 2584.91f, Z = 38.08f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 34, X = 1077.8f, Y = -775.95f, Z = 58.22f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 35, X = 1138.75f, Y = -469.1f, Z = 66.73f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 36, X = 1166.8f, Y = -456.65f, Z = 66.79f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 37, X = 1153.92f, Y = -326.79f, Z = 69.21f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 38, X = 119.47f, Y = -883.8f, Z = 31.12f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 39, X = 150.04f, Y = -1040.38f, Z = 29.37f, T = 1, IsATM = false, displaysBlip = true},
                new EconomyLocation {LocationId = 40, X = 147.72f, Y = -1035.45f, Z = 29.34f, T = 1, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 41, X = 146.1f, Y = -1034.84f, Z = 29.34f, T = 1, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 42, X = 380.77f, Y = 323.71f, Z = 103.57f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 43, X = 236.37f, Y = 219.49f, Z = 106.29f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 44, X = 236.78f, Y = 218.61f, Z = 106.29f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 45, X = 237.2f, Y = 217.67f, Z = 106.29f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 46, X = 237.62f, Y = 216.79f, Z = 106.29f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 47, X = 237.99f, Y = 215.85f, Z = 106.29f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 48, X = 265.61f, Y = 214f, Z = 106.28f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 49, X = 265.26f, Y = 213.07f, Z = 106.28f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 50, X = 264.9f, Y = 212.14f, Z = 106.28f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 51, X = 264.55f, Y = 211.28f, Z = 106.28f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 52, X = 264.16f, Y = 210.15f, Z = 106.28f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 53, X = 241.27f, Y = 225.11f, Z = 106.29f, T = 2, IsATM = false, displaysBlip = false},
                new EconomyLocation {LocationId = 54, X = 243.02f, Y = 224.43f, Z = 106.29f, T = 2, IsATM = false, displaysBlip = false},
                new EconomyLocation {LocationId = 55, X = 246.4f, Y = 223.13f, Z = 106.29f, T = 2, IsATM = false, displaysBlip = true},
                new EconomyLocation {LocationId = 56, X = 248.23f, Y = 222.51f, Z = 106.29f, T = 2, IsATM = false, displaysBlip = false},
                new EconomyLocation {LocationId = 57, X = 251.63f, Y = 221.25f, Z = 106.29f, T = 2, IsATM = false, displaysBlip = false},
                new EconomyLocation {LocationId = 58, X = 253.44f, Y = 220.65f, Z = 106.29f, T = 2, IsATM = false, displaysBlip = false},
                new EconomyLocation {LocationId = 59, X = 129.87f, Y = -1292.87f, Z = 29.27f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 60, X = 129.41f, Y = -1292.05f, Z = 29.27f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 61, X = 129.03f, Y = -1291.35f, Z = 29.27f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 62, X = 33.15f, Y = -1348.04f, Z = 29.5f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 63, X = -594.53f, Y = -1161.67f, Z = 22.32f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 64, X = -596.03f, Y = -1161.76f, Z = 22.32f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 65, X = -526.44f, Y = -1222.75f, Z = 18.45f, T = 2, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 66, X = 1822.62f, Y = 3683.12f, Z = 34.28f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 67, X = 2683.12f, Y = 3286.59f, Z = 55f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 68, X = -2072.45f, Y = -317.3f, Z = 12.32f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 69, X = -717.61f, Y = -915.7f, Z = 19.22f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 70, X = -56.89f, Y = -1752.04f, Z = 29.42f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 71, X = 289f, Y = -1256.76f, Z = 29.44f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 72, X = 288.83f, Y = -1282.21f, Z = 29.63f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 73, X = 158.67f, Y = 234.2f, Z = 106.63f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 74, X = -1289.28f, Y = -226.83f, Z = 42.45f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 75, X = -1285.67f, Y = -225.35f, Z = 42.45f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 76, X = -1282.63f, Y = -210.97f, Z = 42.45f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 77, X = -1286.23f, Y = -213.42f, Z = 42.45f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 78, X = -1570.18f, Y = -546.58f, Z = 34.95f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 79, X = -1571.04f, Y = -547.25f, Z = 34.96f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 80, X = -1430.2f, Y = -211.03f, Z = 46.5f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 81, X = -273.03f, Y = -2024.57f, Z = 30.15f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 82, X = -261.98f, Y = -2012.34f, Z = 30.15f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 83, X = -254.4f, Y = -692.38f, Z = 33.61f, T = 2, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 84, X = -301.91f, Y = -829.97f, Z = 32.42f, T = 2, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 85, X = -303.33f, Y = -829.84f, Z = 32.42f, T = 2, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 86, X = 114.4f, Y = -776.47f, Z = 31.42f, T = 2, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 87, X = 111.28f, Y = -775.25f, Z = 31.44f, T = 2, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 88, X = 296.38f, Y = -894.26f, Z = 29.23f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 89, X = 295.75f, Y = -896.09f, Z = 29.22f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 90, X = 24.44f, Y = -945.96f, Z = 29.36f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 91, X = -537.8f, Y = -854.45f, Z = 29.32f, T = 2, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 92, X = 89.65f, Y = 2.49f, Z = 68.31f, T = 2, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 93, X = -618.32f, Y = -706.85f, Z = 30.02f, T = 2, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 94, X = -618.24f, Y = -708.85f, Z = 30.05f, T = 2, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 95, X = -611.86f, Y = -704.78f, Z = 31.24f, T = 2, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 96, X = -614.55f, Y = -704.83f, Z = 31.24f, T = 2, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 97, X = -866.66f, Y = -187.78f, Z = 37.84f, T = 2, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 98, X = -867.59f, Y = -186.12f, Z = 37.84f, T = 2, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 99, X = -1212.73f, Y = -330.8f, Z = 37.79f, T = 1, IsATM = false, displaysBlip = true},
                new EconomyLocation {LocationId = 100, X = -1204.98f, Y = -326.32f, Z = 37.84f, T = 1, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 101, X = -1205.74f, Y = -324.8f, Z = 37.85f, T = 1, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 102, X = -710.03f, Y = -818.9f, Z = 23.73f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 103, X = -712.9f, Y = -818.9f, Z = 23.73f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 104, X = -660.62f, Y = -854.05f, Z = 24.49f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 105, X = -821.71f, Y = -1081.93f, Z = 11.13f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 106, X = 1701.2f, Y = 6426.55f, Z = 32.76f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 107, X = 314.24f, Y = -278.87f, Z = 54.17f, T = 1, IsATM = false, displaysBlip = true},
                new EconomyLocation {LocationId = 108, X = -1415.96f, Y = -211.94f, Z = 46.5f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 109, X = -1430.08f, Y = -211.09f, Z = 46.5f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 110, X = -846.11f, Y = -341.23f, Z = 38.68f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 111, X = -646.75f, Y = -340.22f, Z = 38.68f, T = 0, IsATM = true, displaysBlip = false},
                new EconomyLocation {LocationId = 112, X = 285.51f, Y = 143.37f, Z = 104.17f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 113, X = 527.27f, Y = -160.63f, Z = 57.09f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 114, X = 356.98f, Y = 173.55f, Z = 103.07f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 115, X = 112.69f, Y = -819.34f, Z = 31.34f, T = 0, IsATM = true, displaysBlip = true},
                new EconomyLocation {LocationId = 116, X = -203.79f, Y = -861.37f, Z = 30.27f, T = 0, IsATM = true, displaysBlip = true},
            };
        }
        #region Strings
        /// <summary>
        /// Groups user-facing and key text under Config.Strings. The nested structs declare no
        /// instance fields, only consts, so they serve purely as name paths and are never meant to
        /// hold data. Because consts are inlined, changing a value here takes effect only in code
        /// that is recompiled against it.
        /// </summary>
        public struct Strings
        {
            #region ERRORS
            /// <summary>
            /// Failure messages for account and cash operations. Most are full sentences ending in
            /// a full stop and asking the user to retry or correct input. FAILED_CASH_UPDATE
            /// differs in form, as noted on it.
            /// </summary>
            public struct ERRORS
            {
                /// <summary>
                /// Ends in a colon with no value after it, so any use must append the detail
                /// itself. It also reads as a technical prefix rather than a sentence addressed to
                /// the user.
                /// </summary>
                public const string FAILED_CASH_UPDATE = "Error updating CashOnHand value:";
                /// <summary>
                /// Reports that creating a bank account failed and asks the user to try again
                /// later. It gives no reason, so any cause information has to come from elsewhere.
                /// </summary>
                public const string CREATING_ACCOUNT = "There was an error creating your bank account, please try again later";
                /// <summary>
                /// Refers to the user's own cash ("You do not have enough cash"). That is the
                /// deposit side: money moves from cash on hand into an account.
                /// </summary>
                public const string NO_CASH_FOR_DEPOSIT = "You do not have enough cash right now to make this deposit.";
                /// <summary>
                /// Refers to the account's funds rather than the user's cash. This is the reverse
                /// of NO_CASH_FOR_DEPOSIT, because a withdrawal draws on the account.
                /// </summary>
                public const string NO_CASH_FOR_WITHDRAW = "This account does not have enough cash right now to make this withdraw.";
                /// <summary>
                /// Covers both an invalid amount and a general failure in one message. Whoever
                /// reads it cannot tell which of the two occurred.
                /// </summary>
                public const string INVALID_TRANSACTION_AMOUNT = "An error occurred during this transaction, please ensure you have entered a valid amount, or try again later.";
                /// <summary>
                /// Suggests that too many requests in a short time may be the cause, but hedges
                /// with "may". Code choosing this message therefore need not be certain that a rate
                /// limit was hit.
                /// </summary>
                public const string TRANSACTION_RATELIMIT = "An unidentified error occurred creating this transaction, you may have performed too many requests within a short period of time.";
                /// <summary>
                /// Used for renaming an existing account, and it points at an invalid name or a
                /// temporary failure. NAME_FAIL_LENGTH is the message that carries a concrete
                /// length rule.
                /// </summary>
                public const string RENAME_FAIL = "An error occurred renaming your account, please check you have entered a valid name or try again later.";
                /// <summary>
                /// The 32-character bound is written into the text itself. If the length allowed
                /// for account names changes, this string must be edited to match. For example, a
                /// 33-character name is one that this wording would describe as too long.
                /// </summary>
                public const string NAME_FAIL_LENGTH = "An error occurred naming this account, please ensure the account name is 32 characters or less";
                /// <summary>
                /// A general failure message for moving funds. It carries no amount or account
                /// detail and asks the user to try again later.
                /// </summary>
                public const string TRANSFER_FAIL = "An error occurred transferring these funds, please try again later.";
                /// <summary>
                /// The general failure for closing an account. CLOSE_ACCOUNT_OVERDRAFT is kept
                /// separate so the overdraft case can be reported with its own reason.
                /// </summary>
                public const string CLOSE_ACCOUNT_FAIL = "An error occurred closing this account, please try again later.";
                /// <summary>
                /// The message for a close request refused while the account is overdrawn. Unlike
                /// CLOSE_ACCOUNT_FAIL, it tells the user the cause rather than suggesting a later
                /// retry.
                /// </summary>
                public const string CLOSE_ACCOUNT_OVERDRAFT = "You cannot close your account whilest you are overdraft.";
            }
            #endregion
            #region MESSAGES
            /// <summary>
            /// Non-error text: a salary notice and two interaction prompts.
            /// </summary>
            public struct MESSAGES
            {
                /// <summary>
                /// Stops right after "of", before any amount, so every use must add the salary
                /// figure. No trailing space is stored, so the caller supplies the separator as
                /// well. For example, appending " 500" yields "You received your hourly salary of
                /// 500".
                /// </summary>
                public const string HOURLY_SALARY = "You received your hourly salary of";
                /// <summary>
                /// Begins with the ~INPUT_CONTEXT~ token followed by the action. USE_TELLER uses
                /// the same prefix, so both prompts refer to the same input token.
                /// </summary>
                public const string USE_ATM = "~INPUT_CONTEXT~ use ATM";
                /// <summary>
                /// Pairs with USE_ATM. Which prompt applies would follow from the location being
                /// used, and the IsATM flag in EconomyLocations is the field in this file that
                /// separates the two kinds.
                /// </summary>
                public const string USE_TELLER = "~INPUT_CONTEXT~ interact with bank teller";
            }
            #endregion
            #region STATES
            /// <summary>
            /// Holds short identifier strings rather than sentences, kept apart from the display
            /// text above.
            /// </summary>
            public struct STATES
            {
                /// <summary>
                /// A lowercase key, not display text. C# string equality with == is ordinal and
                /// case-sensitive, so "Cash" or "CASH" would not match this value.
                /// </summary>
                public const string CASH = "cash";
            }
            #endregion
        }
        #endregion
    }
}
