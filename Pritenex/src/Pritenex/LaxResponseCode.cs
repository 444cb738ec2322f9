/*
 * Gives integer codes fixed names, from Success at 0 up to ResetPasswordCodeInvalid at 8800. The
 * numbers are grouped into separate bands with gaps between them. Each value is set explicitly,
 * appears only once, and is larger than the one before it in declaration order. The System
 * namespace is imported so the Obsolete attribute on AccountMonthExpired can be found.
 */
using System;

namespace Pritenex
{
    /// <summary>
    /// The explicit int base type and explicit values make each number independent of member order,
    /// so members can be reordered without changing values. Renaming a member keeps its number but
    /// changes what Enum.ToString returns and what Enum.Parse accepts by name.
    /// </summary>
    public enum LaxResponseCode : int
    {
        /// <summary>
        /// Because Success is 0, default(LaxResponseCode), and any field of this type that was
        /// never assigned, reads as Success.
        /// </summary>
        Success                                     = 0,
        InternalServerError                         = 1,
        MissingAccessToken                          = 2,
        InvalidAccessToken                          = 3,
        MissingPostArgument                         = 4,
        InvalidValueForPost                         = 5,
        InvalidApiVersion                           = 6,
        /// <summary>
        /// The numbering jumps from 6 to 10, and 7, 8, 9 and 13 have no name. Casting one of those
        /// ints still succeeds: (LaxResponseCode)13 gives a value whose ToString is "13", and
        /// Enum.IsDefined reports false for it.
        /// </summary>
        InvalidApiToken                             = 10,
        MethodNotImplemented                        = 11,
        InvalidPlanForMethod                        = 12,
        InvalidContentType                          = 14,
        AccountExpired                              = 15,
        /// <summary>
        /// Obsolete has no message and no error flag here, so code that uses this member still
        /// builds but gets a warning. The value 16 keeps its name, so casting 16 still gives
        /// AccountMonthExpired.
        /// </summary>
        [Obsolete]
        AccountMonthExpired                         = 16,
        InvalidAccountStatusForMethod               = 17,
        InvalidFreeModeForMethod                    = 18,
        RequestThrottled                            = 19,
        AccountLockedOut                            = 20,
        /// <summary>
        /// The 100 band starts here and runs to 105 with no gaps.
        /// </summary>
        UserHadTrial                                = 100,
        TrialCapacityReached                        = 101,
        InvalidPlatform                             = 102,
        InvalidMarket                               = 103,
        InvalidUDID                                 = 104,
        BlacklistedIP                               = 105,
        /// <summary>
        /// The 200 band has only three members, 200 to 202.
        /// </summary>
        InvalidRegistrationToken                    = 200,
        NoDIDInRateCenter                           = 201,
        NoDIDInAvailableInventory                   = 202,
        /// <summary>
        /// The 300 band is not contiguous: it covers 300 to 309, then 319 to 321, then 325 to 327,
        /// with the numbers in between unnamed.
        /// </summary>
        InvalidEmailAddress                         = 300,
        NonUniqueEmailAddressActiveAccount          = 301,
        AccountCreationFailed                       = 302,
        NumberNotReserved                           = 303,
        InvalidAccountTypeValue                     = 304,
        InvalidPasswordValue                        = 305,
        InvalidForwardingNumber                     = 306,
        ForbiddenForwardingNumber                   = 307,
        InvalidPlan                                 = 308,
        InvalidCNAMValues                           = 309,
        /// <summary>
        /// The jump from 309 to 319 leaves 310 to 318 without names.
        /// </summary>
        InvalidCCPre                                = 319, 
        InvalidCCSoft                               = 320,
        InvalidCCHard                               = 321,
        NonUniqueEmailAddressPurgedAccount          = 325,
        CellPhoneInUse                              = 326,
        CellPhoneNotVerified                        = 327,
        InvalidAppleReceipt                         = 350,
        AppStoreError                               = 351,
        /// <summary>
        /// The last digit encodes the suffix, and the CellPhoneInUse group below repeats it 10
        /// higher. ActiveTrial ends in 0, PDTrial in 1, ExpiredTrial in 2, ActivePaid in 5, PDPaid
        /// in 6, ExpiredPaid in 7 and CancelledFraud in 8. For example, 362 and 372 are both
        /// ExpiredTrial.
        /// </summary>
        NonUniqueEmailActiveTrial                   = 360,
        NonUniqueEmailPDTrial                       = 361,
        NonUniqueEmailExpiredTrial                  = 362,
        NonUniqueEmailActivePaid                    = 365,  
        NonUniqueEmailPDPaid                        = 366,
        NonUniqueEmailExpiredPaid                   = 367,
        NonUniqueEmailCancelledFraud                = 368,
        /// <summary>
        /// Each value here is its NonUniqueEmail counterpart plus 10, so 378 pairs with 368
        /// (CancelledFraud). The numbers 363, 364, 373 and 374 are unnamed.
        /// </summary>
        CellPhoneInUseActiveTrial                   = 370,
        CellPhoneInUsePDTrial                       = 371,
        CellPhoneInUseExpiredTrial                  = 372,
        CellPhoneInUseActivePaid                    = 375,      
        CellPhoneInUsePDPaid                        = 376,
        CellPhoneInUseExpiredPaid                   = 377,
        CellPhoneInUseCancelledFraud                = 378,
        CantUseTollFreeWithPlan                     = 380,
        UnknownConfirmationToken                    = 400,
        InvalidEmail                                = 500,
        /// <summary>
        /// 501 has no name, so the values go straight from 500 to 502.
        /// </summary>
        InvalidPassword                             = 502,
        InvalidPhoneNumber                          = 503,
        PhoneAlreadyVerified                        = 600,
        InvalidVerifyPhoneNumber                    = 601,
        NoAccessOrRegToken                          = 602,
        VerificationCodeNotFound                    = 700,
        VerificationCallNoAnswer                    = 701,
        VerificationCallWrongCode                   = 702,
        FwdNumberInvalidAccountType                 = 800,
        OptionalUpdate                              = 900,
        MandatoryUpdate                             = 901,
        AppDiscountinued                            = 902,
        AppNotFound                                 = 903,
        InvalidVersion                              = 904,
        /// <summary>
        /// The 1100 band holds InvalidExtensionNumber2 at 1103. That code is separate from
        /// InvalidExtensionNumber at 7000, so a check against one value never matches the other.
        /// </summary>
        EmailRequiresVerification                   = 1100,
        CantChangeImmutablePropery                  = 1101,
        ExtensionsCantChangeOthers                  = 1102,
        InvalidExtensionNumber2                     = 1103,
        NoNumberInAreaAvailable                     = 1300,
        NoTFNumberAvailable                         = 1301,
        TFInvalidSearchTerm                         = 1302,
        AlreadyOnPlan                               = 1500,
        ExtensionCannotChangePlan                   = 1501,
        CantDowngradeTollFree                       = 1502,
        CantDowngradeFaxOrDS                        = 1503,
        CantDowngradeMultiline                      = 1504,
        InvalidLineNumber                           = 1600,
        /// <summary>
        /// The SMS members fill 2100 to 2112 with no gaps, so a range test from 2100 to 2112 picks
        /// out exactly this group.
        /// </summary>
        SMSDisabled                                 = 2100,
        SMSInvalidRecepient                         = 2101,
        SMSPriorityTooLow                           = 2102,
        SMSInvalidRequest                           = 2103,
        SMSSendError                                = 2104,
        SMSSendOutOfNetwork                         = 2105,
        SMSInvalidAttachment                        = 2106,
        SMSInvalidAttachmentFileName                = 2107,
        SMSTooManyRecipients                        = 2108,
        SMSInvalidAttachmentEmpty                   = 2109,
        SMSUnableToStoreAttachment                  = 2110,
        SMSInvalidRecipientNumber                   = 2111,
        SMSInvalidRecipientOutOfNetwork             = 2112,
        /// <summary>
        /// The two Conf groups are in separate hundreds: the state group uses 2700 and 2701, and
        /// the drop group uses 2800.
        /// </summary>
        ConfStatePermissionDenied                   = 2700,
        ConfStateInvalidNumber                      = 2701,
        ConfDropPermissionDenied                    = 2800,
        InvalidGreetingType                         = 3000,
        InvalidGreetingRequest                      = 3001,
        GreetingTypeHasNoDefault                    = 3002,
        TooManyFwdRules                             = 3100,
        FwdRulesAlreadyExists                       = 3101,
        FwdRuleNotFound                             = 3200,
        FwdInvalidSnapbackNumber                    = 3201,
        FwdInvalidNumber                            = 3202,
        InvalidRingCount                            = 3500,
        CantTurnOnSMSFwd                            = 3700,
        CantTurnOnSMSFwdPrimaryFwdIsLine2           = 3701,
        /// <summary>
        /// The 3700 band mixes SMS forwarding and international call limit codes in one run, 3700
        /// to 3704.
        /// </summary>
        CantSetIntlCallLimitOnFreeOrBlocked         = 3702,
        CantSetIntlCallLimitFailure                 = 3703,
        CantSetIntlCallLimitInvalidValue            = 3704,
        InvalidCallerIdANISubstitute                = 4200,
        CallQueueDialInNotConfigured                = 4600,
        NotACellPhone                               = 4700,
        ReceiptAlreadyUsed                          = 4800,
        CallQueueInvalidNumber                      = 4900,
        ExtensionCannotUpdateCC                     = 5500,
        InvalidRecordingTn                          = 5600,
        InvalidRecordingId                          = 5700,
        RecordingWasNotCompleted                    = 5701,
        InvalidContactId                            = 6100,
        InvalidFaxNumberInUse                       = 6400,
        InvalidFaxToEmailInUse                      = 6401,
        FaxNotAllowed                               = 6402,
        FaxAlreadyProvisioned                       = 6403,
        /// <summary>
        /// Fax codes are split across two bands: 6400 to 6403 above, and 6700 here.
        /// </summary>
        InvalidFaxNumber                            = 6700,
        InvalidEmailForPasswordReset                = 6800,
        InvalidPhoneAndEmailForPasswordReset        = 6900,
        InvalidExtensionNumber                      = 7000,
        OneOrMoreExtensionsNotDeleted               = 7001,
        InvalidInvitationEmail                      = 7200,
        InviteNotSent                               = 7201,
        OneOrMoreInvitesFailed                      = 7202,
        PortRequestNotCreated                       = 7300,
        PortRequestAddExtForbidden                  = 7301,
        PortRequestInvalidTN                        = 7302,
        PortRequestInvalidBTN                       = 7303,
        DeleteAccountFailedPendingPort              = 7600,
        DeleteAccountFailedExtension                = 7601,
        DeleteAccountFailedError                    = 7602,
        ChargeBalanceInvalidStatus                  = 7700,
        /// <summary>
        /// The ChargeBalance members take 7700 to 7702, one code each for status, zero balance and
        /// failure.
        /// </summary>
        ChargeBalanceZeroBalance                    = 7701,
        ChargeBalanceFailed                         = 7702,
        AANotConfigured                             = 7800,
        AARequiresMainGreeting                      = 8000,
        AADestinationIsRequired                     = 8001,
        AAVMSettingsIsRequired                      = 8002,
        AAMessageIsRequired                         = 8003,
        AADestinationIsInvalid                      = 8004,
        /// <summary>
        /// 8250 stands alone between the 8000 band and 8800.
        /// </summary>
        AAAndFwdAreInvalid                          = 8250,
        /// <summary>
        /// A comma after the last member is legal C#, so new members can be added below this line.
        /// C# also accepts duplicate enum values, so a new member given an existing number would
        /// compile. The two names would then compare equal, and ToString could return either name.
        /// </summary>
        ResetPasswordCodeInvalid                    = 8800,
    }
}
