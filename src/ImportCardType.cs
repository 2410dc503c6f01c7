namespace EstateCardImport {
    public enum ImportCardType {
        Default = 0,
        Purchase = 1,
        Leave = 2,
        ChangeCost = 4,
        AcceptEnter = 8,
        ReceiveCards = 16,
    }

    /// <summary>
    /// Members are declared as plain sequential numbers. TransferToBalanceOtherOrg (3) has the same
    /// bits as AcceptToBalance combined with RenoveFromBalance, so a bitwise test on it also
    /// matches those two.
    /// </summary>
    [System.Flags]
    public enum MoveType {
        None = 0,
        // Принятие к учету и оформление ОС, проданных с торгов, в собственность
        AcceptToBalance = 1,
        // Снятие с учета и оформление ОС, проданных с торгов, в собственность
        RenoveFromBalance = 2,
        // Передача на баланс другого ОГВ объектов завещанных наследнику
        TransferToBalanceOtherOrg = 3,
        // Списание безвозмездно полученного имущества
        WriteOff = 4,
    }

    /// <summary>
    /// Building is 0, so HasFlag(Building) is true for every value, and the values from 3 upward
    /// overlap bitwise. Compare the values with equality.
    /// </summary>
    [System.Flags]
    public enum ObjectType {
        Building = 0,
        Apartment = 1,
        Barn = 2,
        Transport = 3,
        Communication = 4,
        Stuff = 5,
        UnderConstruction = 6,
        IntellectualPropertyItem = 7,
        MotorRoad = 8,
    }
}
