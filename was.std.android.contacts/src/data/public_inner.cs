namespace was.std.android.contacts.data {

    public enum Location {
        None = 0,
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
        None = 0,
        Internet = 1,         // 1 Specifies that the electronic messaging account uses Internet e-mail addressing.
        /// <summary>
        /// Value 2, following Internet.
        /// </summary>
        X400,                 // Specifies that the electronic messaging account uses X.400 addressing.

    }

    /// <summary>
    /// A default LabelDefinition holds None in all three enum fields.
    /// </summary>
    public struct LabelDefinition {
        public Location LocationType;

        /// <summary>
        /// None marks this as unset.
        /// </summary>
        public DeliveryTypeGeo DeliveryTypeGeo;  // OPTIONAL
        public DeliveryTypePhysical DeliveryTypePhysical;

        public string Address;

    }
    public enum DeliveryTypeGeo {
        None = 0,
        Dom = 1,
        Intl = 2
    }
    public enum DeliveryTypePhysical {
        None = 0,
        Postal = 1,
        Parcel = 2
    }    


}
