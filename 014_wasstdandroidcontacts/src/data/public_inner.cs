namespace was.std.android.contacts.data {

    public enum Location {
        Home = 1,  
        Work,      
        Car,       
    }
    
    /// <summary>
    /// Specifies the order in which a person's name is expected to appear when displayed on screen.
    /// </summary>
    public enum VCardNameOrder { // FirstThenLast || LastThenFirst
    
        /// <summary>
        /// Value 0, so this is the default order.
        /// </summary>
        FirstThenLast,
        /// <summary>
        /// The last name should appear before the first name.
        /// </summary>
        LastThenFirst
    
    }

    public enum EmailType {  // the type of electronic messaging account. 
        Internet = 1,         // 1 Specifies that the electronic messaging account uses Internet e-mail addressing.
        /// <summary>
        /// Value 2, following Internet.
        /// </summary>
        X400,                 // Specifies that the electronic messaging account uses X.400 addressing.

    }

    /// <summary>
    /// A default LabelDefinition holds 0 in all three enum fields, and 0 is not a named member of
    /// Location, DeliveryTypeGeo or DeliveryTypePhysical.
    /// </summary>
    public struct LabelDefinition {
        public Location LocationType;

        /// <summary>
        /// 0 can mark this as unset, since the members start at 1.
        /// </summary>
        public DeliveryTypeGeo DeliveryTypeGeo;  // OPTIONAL
        public DeliveryTypePhysical DeliveryTypePhysical;

        public string Address;

    }
    public enum DeliveryTypeGeo {
        Dom = 1,
        Intl = 2
    }
    public enum DeliveryTypePhysical {
        Postal = 1,
        Parcel = 2
    }    


}
