namespace TB_Client
{
    /// <summary>
    /// Game ids as the deliveries and Game.getGameVersion number them.
    /// </summary>
    enum _Game
    {
        Ets2 = 1,
        Ats = 2
    }

    enum _Event
    {
        ActualDelivery = 1,
        StartDelivery = 2,
        FinishDelivery = 3,
        FinedEvent = 4,
        TollgateEvent = 5,
        FerryEvent = 6,
        TrainEvent = 7,
        RefuelEvent = 8,
        SpeedViolation = 9,
        SpeedSuspiciousOver180 = 10,
        SpeedSuspiciousOverMax = 11
    }

    enum _StatusDelivery
    {
        StartSavingFile = 1,
        Delivered = 2,
        Canceled = 3,
        Accepted = 4,
        AcceptedDuplicate = 5,
        Refused = 6,
        Error = 7,
        NoProfile = 8
    }

    /// <summary>
    /// The service's delivery id passed with a status; Default while there is none.
    /// </summary>
    enum _DeliveryReturnable
    {
        Default = 0
    }
}
