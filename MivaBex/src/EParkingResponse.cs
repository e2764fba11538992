/*
 * Byte codes for parking replies. Codes 0x00 to 0x05, 0x10 to 0x13, 0x20 to 0x23, 0x30 to 0x35 and
 * 0x40 repeat the electronic purse reply names and values. This enum adds login and name codes
 * (0x06 to 0x0B), car input results (0x80 to 0x8E), car output and name availability results (0xB0
 * to 0xC8), a capacity result (0x50) and property errors (0xE0 to 0xE2). Members are not declared
 * in numeric order, so a cast from a byte matches by value, never by position.
 */
namespace MivaBex
{
    public enum EParkingResponse : byte
    {
        /// <summary>
        /// Zero is the enum default, so an unset reply reads as UnknownResponse.
        /// </summary>
        UnknownResponse = 0x00,
        AccountExist = 0x01,
        NoAccountExist = 0x02,
        CardIDExist = 0x03,
        CardIDNotFound = 0x04,
        CommandDoesNotSupported = 0x05,
        LoginSucceed = 0x06,
        LoginFailed = 0x07,
        LoginDenied = 0x08,
        UserNameAvailable = 0x09,
        UserNameIsNotAvailable = 0x0A,
        UserCodeIsExpired = 0x0B,
        
        PasswordIsValid = 0x10,    
        PasswordIsNotValid = 0x11,
        PasswordCheckingIsNeeded = 0x12,
        NoPasswordCheckingIsNeeded = 0x13,

        FingerPrintIsValid = 0x20,
        FingerPrintIsNotValid = 0x21,
        FingerPrintCheckingIsNeeded = 0x22,
        NoFingerPrintCheckingIsNeeded = 0x23,

        LimitationExceed = 0x30,
        UseBeforeStartDate = 0x31,
        UseAfterEndDate = 0x32,
        UseBeforeStartTime = 0x33,
        UseAfterEndTime = 0x34,

        CanNotUpdateDatabase = 0x35,
        
        AccountIsLocked = 0x40,

        /// <summary>
        /// Car input codes run without gaps from 0x80 to 0x8E, with CarInputDone first.
        /// </summary>
        CarInputDone = 0x80, 

        CardIDAlreadyInUsed = 0x81,

        InUserCodeNotFound = 0x82,

        CarTypeCodeNotFound = 0x83,

        InTariffCodeNotFound = 0x84,

        CarNameCodeNotFound = 0x85,

        CarColorCodeNotFound = 0x86,

        CarCityCodeNotFound = 0x87,

        InCanNotUpdateParkingDataTable = 0x88,

        CardIDDoesNotRecognized = 0x89,

        CardIDDoesNotAssignedToCarType = 0x8A,

        CarTypeCodeIsInvalid = 0x8B,

        InUserCodePermissionDoesNotGranted = 0x8C,

        InUserCodeIsExpired = 0x8D,

        MinimumCreditIsRequired = 0x8E,

        CarOutputDone = 0xB0,

        /// <summary>
        /// 0xC0 is used here, so the city-name pair below takes 0xBF and 0xC1 around it.
        /// </summary>
        CarOutputPreviewDone = 0xC0,

        CardIDDoesNotInUsed = 0xB1,

        OutUserCodeNotFound = 0xB2,

        OutTariffCodeNotFound = 0xB3,

        OutTariffDetailCodeNotFound = 0xB4,

        OutTariffCodeIsInactive = 0xB5,

        OutTariffCodeIsInvalid = 0xB6,

        /// <summary>
        /// No member uses 0xB7, so a byte of that value casts to an unnamed value.
        /// </summary>
        OutCanNotUpdateParkingDataTable = 0xB8,

        CarTypeNameIsAvailable = 0xB9,
        CarTypeNameIsNotAvailable = 0xBA,

        CarNameIsAvailable = 0xBB,
        CarNameIsNotAvailable = 0xBC,

        CarColorNameIsAvailable = 0xBD,
        CarColorNameIsNotAvailable = 0xBE,

        CarCityNameIsAvailable = 0xBF,
        CarCityNameIsNotAvailable = 0xC1,

        CarNumberIsAvailable = 0xC2,
        CarNumberIsNotAvailable = 0xC3,

        CreditParkingNotApplicant = 0xC4,
        CreditElectronicPurseNotApplicant = 0xC5,

        OutUserCodePermissionDoesNotGranted = 0xC6,

        OutUserCodeIsExpired = 0xC7,
        
        /// <summary>
        /// Written in lower case hex, but it is 0xC8, the last of the output range.
        /// </summary>
        OutTariffDetailPeriodicTimeTableHasGap = 0xc8,

        /// <summary>
        /// 0x50 is declared after the output codes but sits numerically below the car input range.
        /// </summary>
        GetParkingCapacityDone = 0x50,

        /// <summary>
        /// The 0xE0 run is the highest range used by any member.
        /// </summary>
        ParkingPropertyNotFound = 0xE0,

        ParkingPropertyNotInitialized = 0xE1,

        ParkingCapacityOverflow = 0xE2
    };
}
