/*
 * Converts hotel channel data between this namespace's own classes and the same-named types in
 * SPMS2CRS, in both directions for most types. Each class holds plain settable properties and
 * static Map overloads; the compiler picks the direction from the argument type, so
 * Map(SPMS2CRS.X) returns a local X and Map(X) returns an SPMS2CRS.X. Scalar members are copied
 * one to one by object initializers. List members are rebuilt element by element into a fresh
 * list, so the result always has a non-null list. A null argument to any Map throws
 * NullReferenceException on its first member read, because no Map checks its input.
 */
namespace ChannelManagement.Classes
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Net;
    using System.Net.Sockets;
    using SdlUtils;

    /// <summary>
    /// Channel-side view of one property (venue): identity keys, addresses, contacts, policies,
    /// deposit and transport terms, location and its rates. The two Map overloads below copy every
    /// member listed here, so adding a property means adding it to both initializers or it silently
    /// drops out of the round trip.
    /// </summary>
    public  class ChannelProperty

    {

        /// <summary>
        /// ChannelPropertyID, VenueID and ChannelID are the keys that tie this record to others;
        /// ChannelDiscount and BDCOpportunity carry the same ChannelPropertyID and VenueID pair.
        /// </summary>
        public int ChannelPropertyID { get; set; }
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public int SecurityDepositCollectNumDays { get; set; }
        public int PostalCountryID { get; set; }
        public int PhysicalCountryID { get; set; }
        public int Rooms { get; set; }
        public int StarGrading { get; set; }
        public string HotelCode { get; set; }
        public string PropertyName { get; set; }
        public string PetsPolicy { get; set; }
        public string ChildPolicy { get; set; }
        public string ChildPolicy2 { get; set; }
        public string SecurityDepositReturnWhen { get; set; }
        public string SecurityDepositReturnMethod { get; set; }
        public string SecurityDepositCollectWhen { get; set; }
        public string SecurityDepositCollectMethod { get; set; }
        public string AirportName { get; set; }
        public string DistFromAirport { get; set; }
        public string AirportCode { get; set; }
        public string JourneyTime { get; set; }
        public string TransportType { get; set; }
        public string PostalAddress { get; set; }
        public string PostalProv { get; set; }
        public string PostalCode { get; set; }
        public string PostalCity { get; set; }
        public string PhysicalAddress { get; set; }
        public string PhysicalProv { get; set; }
        public string PhysicalCode { get; set; }
        public string PhysicalCity { get; set; }
        public string AdminFirstname { get; set; }
        public string AdminLastname { get; set; }
        public string AdminEmail { get; set; }
        public string AdminTell { get; set; }
        public string AdminCell { get; set; }
        public string VenueType { get; set; }
        public string LanguagesSpoken { get; set; }
        public string WebDescriptionShort { get; set; }
        public string EventsActivities { get; set; }
        public string Attractions { get; set; }
        public string TimeArrive { get; set; }
        public string TimeArriveTo { get; set; }
        public string TimeDepart { get; set; }
        public string Directions { get; set; }
        /// <summary>
        /// Assigned directly in both Map overloads, not rebuilt item by item like Rates, so
        /// whatever the source holds (including null) is what the result holds.
        /// </summary>
        public List<string> FacilitiesProvided { get; set; }
        /// <summary>
        /// These flags are plain bool, not bool?, so an unset flag reads false and cannot be told
        /// apart from an explicit false.
        /// </summary>
        public bool HasRestaurant { get; set; }
        public bool GuestIdentification { get; set; }
        public bool InformArrivalTime { get; set; }
        public bool Renovation { get; set; }
        public bool PayBeforeStay { get; set; }
        public bool SecurityDeposit { get; set; }
        public bool TattooRestriction { get; set; }
        public bool TransportArranged { get; set; }
        public bool CAPIAuthorised { get; set; }
        /// <summary>
        /// Plain DateTime rather than DateTime?, so an unset renovation range reads
        /// DateTime.MinValue. Check Renovation before trusting either date.
        /// </summary>
        public DateTime RenovationTo { get; set; }
        public DateTime RenovationFrom { get; set; }
        /// <summary>
        /// Coordinates are copied as doubles with no range check; nothing here limits latitude to
        /// ±90 or longitude to ±180.
        /// </summary>
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        /// <summary>
        /// The three amounts are decimal, so the Map overloads carry them over exactly with no
        /// rounding.
        /// </summary>
        public decimal SecurityDepositAmount { get; set; }
        public decimal TransportPrice { get; set; }
        public decimal BreakfastPrice { get; set; }
        /// <summary>
        /// The only member Map rebuilds element by element. Each ChannelPropertyRates goes through
        /// its own Map overload.
        /// </summary>
        public List<ChannelPropertyRates> Rates { get; set; }
        public String CancelPolicy { get; set; }
        public string WelcomeMessage { get; set; }
        public string AllowedCategory { get; set; }


        /// <summary>
        /// Builds a local ChannelProperty from the SPMS2CRS one. All scalar and string members are
        /// copied by name in one initializer, then Rates is rebuilt separately. For example, a
        /// source with 3 rates yields a result whose Rates list has 3 new local
        /// ChannelPropertyRates objects.
        /// </summary>
        public static ChannelProperty Map(SPMS2CRS.ChannelProperty pChannelProperty)
        {
            // Initializer order is alphabetical for the most part, with CancelPolicy,
            // WelcomeMessage and AllowedCategory appended at the end; order has no effect since
            // each assignment is independent.
            ChannelProperty value = new ChannelProperty
            {

                AdminCell = pChannelProperty.AdminCell,
                AdminEmail = pChannelProperty.AdminEmail,
                AdminFirstname = pChannelProperty.AdminFirstname,
                AdminLastname = pChannelProperty.AdminLastname,
                AdminTell = pChannelProperty.AdminTell,
                AirportCode = pChannelProperty.AirportCode,
                AirportName = pChannelProperty.AirportName,
                Attractions = pChannelProperty.Attractions,
                BreakfastPrice = pChannelProperty.BreakfastPrice,
                CAPIAuthorised = pChannelProperty.CAPIAuthorised,
                ChannelID = pChannelProperty.ChannelID,
                ChannelPropertyID = pChannelProperty.ChannelPropertyID,
                ChildPolicy = pChannelProperty.ChildPolicy,
                ChildPolicy2 = pChannelProperty.ChildPolicy2,
                Directions = pChannelProperty.Directions,
                DistFromAirport = pChannelProperty.DistFromAirport,
                EventsActivities = pChannelProperty.EventsActivities,
                FacilitiesProvided = pChannelProperty.FacilitiesProvided,
                GuestIdentification = pChannelProperty.GuestIdentification,
                HasRestaurant = pChannelProperty.HasRestaurant,
                HotelCode = pChannelProperty.HotelCode,
                InformArrivalTime = pChannelProperty.InformArrivalTime,
                JourneyTime = pChannelProperty.JourneyTime,
                LanguagesSpoken = pChannelProperty.LanguagesSpoken,
                Latitude = pChannelProperty.Latitude,
                Longitude = pChannelProperty.Longitude,
                PayBeforeStay = pChannelProperty.PayBeforeStay,
                PetsPolicy = pChannelProperty.PetsPolicy,
                PhysicalAddress = pChannelProperty.PhysicalAddress,
                PhysicalCity = pChannelProperty.PhysicalCity,
                PhysicalCode = pChannelProperty.PhysicalCode,
                PhysicalCountryID = pChannelProperty.PhysicalCountryID,
                PhysicalProv = pChannelProperty.PhysicalProv,
                PostalAddress = pChannelProperty.PostalAddress,
                PostalCity = pChannelProperty.PostalCity,
                PostalCode = pChannelProperty.PostalCode,
                PostalCountryID = pChannelProperty.PostalCountryID,
                PostalProv = pChannelProperty.PostalProv,
                PropertyName = pChannelProperty.PropertyName,
                Renovation = pChannelProperty.Renovation,
                RenovationFrom = pChannelProperty.RenovationFrom,
                RenovationTo = pChannelProperty.RenovationTo,
                Rooms = pChannelProperty.Rooms,
                SecurityDeposit = pChannelProperty.SecurityDeposit,
                SecurityDepositAmount = pChannelProperty.SecurityDepositAmount,
                SecurityDepositCollectMethod = pChannelProperty.SecurityDepositCollectMethod,
                SecurityDepositCollectNumDays = pChannelProperty.SecurityDepositCollectNumDays,
                SecurityDepositCollectWhen = pChannelProperty.SecurityDepositCollectWhen,
                SecurityDepositReturnMethod = pChannelProperty.SecurityDepositReturnMethod,
                SecurityDepositReturnWhen = pChannelProperty.SecurityDepositReturnWhen,
                StarGrading = pChannelProperty.StarGrading,
                TattooRestriction = pChannelProperty.TattooRestriction,
                TimeArrive = pChannelProperty.TimeArrive,
                TimeArriveTo = pChannelProperty.TimeArriveTo,
                TimeDepart = pChannelProperty.TimeDepart,
                TransportArranged = pChannelProperty.TransportArranged,
                TransportPrice = pChannelProperty.TransportPrice,
                TransportType = pChannelProperty.TransportType,
                VenueID = pChannelProperty.VenueID,
                VenueType = pChannelProperty.VenueType,
                WebDescriptionShort = pChannelProperty.WebDescriptionShort,
                CancelPolicy = pChannelProperty.CancelPolicy,
                WelcomeMessage = pChannelProperty.WelcomeMessage,
                AllowedCategory = pChannelProperty.AllowedCategory
            };

            // Set before the check so the result's Rates is an empty list, never null, even when
            // the source has no rates. Callers can iterate it without a null test.
            value.Rates = new List<ChannelPropertyRates>();

            // The loop is skipped whenever the SdlUtils helper returns true for the source Rates,
            // which also keeps a null source list from being indexed.
            if (!SdlUtils.SdlCache.ListIsNullOrEmpty(pChannelProperty.Rates))
            {
                // Index-based loop preserves source order, so rate i in the result corresponds to
                // rate i in the source.
                for (int i = 0; i < pChannelProperty.Rates.Count; i++)
                {
                    // The argument is an SPMS2CRS.ChannelPropertyRates here, so overload
                    // resolution picks the ChannelPropertyRates.Map that returns the local type.
                    value.Rates.Add(Classes.ChannelPropertyRates.Map(pChannelProperty.Rates[i]));
                }
            }

            // The returned object is new, but string members and FacilitiesProvided take whatever
            // the source properties returned.
            return value;
        }


        /// <summary>
        /// Mirror of the inbound Map: builds an SPMS2CRS.ChannelProperty from a local one with the
        /// same member list. Keep the two initializers in step, since a member present in only one
        /// of them is lost on a round trip.
        /// </summary>
        public static SPMS2CRS.ChannelProperty Map(Classes.ChannelProperty pChannelProperty)
        {
            // Same assignments as the inbound initializer, read from the local object instead.
            SPMS2CRS.ChannelProperty value = new SPMS2CRS.ChannelProperty
            {

                AdminCell = pChannelProperty.AdminCell,
                AdminEmail = pChannelProperty.AdminEmail,
                AdminFirstname = pChannelProperty.AdminFirstname,
                AdminLastname = pChannelProperty.AdminLastname,
                AdminTell = pChannelProperty.AdminTell,
                AirportCode = pChannelProperty.AirportCode,
                AirportName = pChannelProperty.AirportName,
                Attractions = pChannelProperty.Attractions,
                BreakfastPrice = pChannelProperty.BreakfastPrice,
                CAPIAuthorised = pChannelProperty.CAPIAuthorised,
                ChannelID = pChannelProperty.ChannelID,
                ChannelPropertyID = pChannelProperty.ChannelPropertyID,
                ChildPolicy = pChannelProperty.ChildPolicy,
                ChildPolicy2 = pChannelProperty.ChildPolicy2,
                Directions = pChannelProperty.Directions,
                DistFromAirport = pChannelProperty.DistFromAirport,
                EventsActivities = pChannelProperty.EventsActivities,
                FacilitiesProvided = pChannelProperty.FacilitiesProvided,
                GuestIdentification = pChannelProperty.GuestIdentification,
                HasRestaurant = pChannelProperty.HasRestaurant,
                HotelCode = pChannelProperty.HotelCode,
                InformArrivalTime = pChannelProperty.InformArrivalTime,
                JourneyTime = pChannelProperty.JourneyTime,
                LanguagesSpoken = pChannelProperty.LanguagesSpoken,
                Latitude = pChannelProperty.Latitude,
                Longitude = pChannelProperty.Longitude,
                PayBeforeStay = pChannelProperty.PayBeforeStay,
                PetsPolicy = pChannelProperty.PetsPolicy,
                PhysicalAddress = pChannelProperty.PhysicalAddress,
                PhysicalCity = pChannelProperty.PhysicalCity,
                PhysicalCode = pChannelProperty.PhysicalCode,
                PhysicalCountryID = pChannelProperty.PhysicalCountryID,
                PhysicalProv = pChannelProperty.PhysicalProv,
                PostalAddress = pChannelProperty.PostalAddress,
                PostalCity = pChannelProperty.PostalCity,
                PostalCode = pChannelProperty.PostalCode,
                PostalCountryID = pChannelProperty.PostalCountryID,
                PostalProv = pChannelProperty.PostalProv,
                PropertyName = pChannelProperty.PropertyName,
                Renovation = pChannelProperty.Renovation,
                RenovationFrom = pChannelProperty.RenovationFrom,
                RenovationTo = pChannelProperty.RenovationTo,
                Rooms = pChannelProperty.Rooms,
                SecurityDeposit = pChannelProperty.SecurityDeposit,
                SecurityDepositAmount = pChannelProperty.SecurityDepositAmount,
                SecurityDepositCollectMethod = pChannelProperty.SecurityDepositCollectMethod,
                SecurityDepositCollectNumDays = pChannelProperty.SecurityDepositCollectNumDays,
                SecurityDepositCollectWhen = pChannelProperty.SecurityDepositCollectWhen,
                SecurityDepositReturnMethod = pChannelProperty.SecurityDepositReturnMethod,
                SecurityDepositReturnWhen = pChannelProperty.SecurityDepositReturnWhen,
                StarGrading = pChannelProperty.StarGrading,
                TattooRestriction = pChannelProperty.TattooRestriction,
                TimeArrive = pChannelProperty.TimeArrive,
                TimeArriveTo = pChannelProperty.TimeArriveTo,
                TimeDepart = pChannelProperty.TimeDepart,
                TransportArranged = pChannelProperty.TransportArranged,
                TransportPrice = pChannelProperty.TransportPrice,
                TransportType = pChannelProperty.TransportType,
                VenueID = pChannelProperty.VenueID,
                VenueType = pChannelProperty.VenueType,
                WebDescriptionShort = pChannelProperty.WebDescriptionShort,
                CancelPolicy = pChannelProperty.CancelPolicy,
                WelcomeMessage = pChannelProperty.WelcomeMessage,
                AllowedCategory = pChannelProperty.AllowedCategory
            };



            // Always a fresh SPMS2CRS list, so the outgoing object never has a null Rates even if
            // the local Rates is null.
            value.Rates = new List<SPMS2CRS.ChannelPropertyRates>();

            // Guards the loop against a null or empty local Rates, which is possible because Rates
            // is a settable property with no default.
            if (!SdlUtils.SdlCache.ListIsNullOrEmpty(pChannelProperty.Rates))
            {
                // Walks the local rates in order; a null element would reach
                // ChannelPropertyRates.Map unchanged.
                for (int i = 0; i < pChannelProperty.Rates.Count; i++)
                {
                    // The argument is now a local ChannelPropertyRates, so the overload returning
                    // SPMS2CRS.ChannelPropertyRates is chosen, matching the target list's element
                    // type.
                    value.Rates.Add(Classes.ChannelPropertyRates.Map(pChannelProperty.Rates[i]));
                }
            }

            // Hands back the outgoing SPMS2CRS object with its rates rebuilt.
            return value;
        }




    }

    /// <summary>
    /// One category entry of an opportunity. It holds a single public field rather than a property,
    /// and both BDCOpportunity Map overloads copy only that field.
    /// </summary>
    public  class BDCOppCategory
    {
        /// <summary>
        /// Read and written directly by the Map loops below; a null value is copied through as
        /// null.
        /// </summary>
        public String CategoryName;

    }

    /// <summary>
    /// An opportunity record tied to a venue and channel property by VenueID and ChannelPropertyID,
    /// with text content, an image and a category list. The Map overloads copy the scalars directly
    /// and rebuild Categories.
    /// </summary>
    public class BDCOpportunity
    {
        public String OpportunityID { get; set; }
        public String Category { get; set; }
        /// <summary>
        /// Separate from the single Category string above; the Map overloads copy both, and nothing
        /// here keeps them consistent with each other.
        /// </summary>
        public List<BDCOppCategory> Categories { get; set; }
        public String Title { get; set; }
        public String Description { get; set; }
        public String Instructions { get; set; }
        public String CTA { get; set; }
        public String URL { get; set; }
        public String DestinationAPI { get; set; }
        public String Implementation { get; set; }
        /// <summary>
        /// Raw bytes, assigned directly in both directions rather than rebuilt element by element.
        /// </summary>
        public byte[] Image { get; set; }
        public String Action { get; set; }
        public int VenueID { get; set; }
        public int ChannelPropertyID { get; set; }

        /// <summary>
        /// Creates a local BDCOpportunity from the SPMS2CRS one: scalars first, then a new category
        /// list filled one CategoryName at a time.
        /// </summary>
        public static BDCOpportunity Map(SPMS2CRS.BDCOpportunity pBDCOpportunity)
        {
            BDCOpportunity value = new BDCOpportunity
            {
                Action = pBDCOpportunity.Action,
                Category = pBDCOpportunity.Category,
                ChannelPropertyID = pBDCOpportunity.ChannelPropertyID,
                CTA = pBDCOpportunity.CTA,
                Description = pBDCOpportunity.Description,
                DestinationAPI = pBDCOpportunity.DestinationAPI,
                Image = pBDCOpportunity.Image,
                Implementation = pBDCOpportunity.Implementation,
                Instructions = pBDCOpportunity.Instructions,
                OpportunityID = pBDCOpportunity.OpportunityID,
                Title = pBDCOpportunity.Title,
                URL = pBDCOpportunity.URL,
                VenueID = pBDCOpportunity.VenueID,
            };
            // Always created, so the result's Categories is empty rather than null when the source
            // has none.
            value.Categories = new List<BDCOppCategory>();

            // Skips the loop when the helper reports the source Categories list as null or empty,
            // so a missing list is never indexed.
            if (!SdlUtils.SdlCache.ListIsNullOrEmpty(pBDCOpportunity.Categories))
            {
                for (int i = 0; i < pBDCOpportunity.Categories.Count; i++)
                {
                    // Builds a new BDCOppCategory per element instead of mapping through a helper,
                    // copying only CategoryName. A null element in the source list throws here on
                    // the CategoryName read.
                    value.Categories.Add(new BDCOppCategory() { CategoryName = pBDCOpportunity.Categories[i].CategoryName });
                }
            }
            // The result shares string and byte-array values with the source but has its own
            // category objects.
            return value;
        }
        /// <summary>
        /// Outbound counterpart: builds an SPMS2CRS.BDCOpportunity with the same scalar list and a
        /// rebuilt category list.
        /// </summary>
        public static SPMS2CRS.BDCOpportunity Map(BDCOpportunity pBDCOpportunity)
        {
            SPMS2CRS.BDCOpportunity value = new SPMS2CRS.BDCOpportunity
            {
                Action = pBDCOpportunity.Action,
                Category = pBDCOpportunity.Category,
                ChannelPropertyID = pBDCOpportunity.ChannelPropertyID,
                CTA = pBDCOpportunity.CTA,
                Description = pBDCOpportunity.Description,
                DestinationAPI = pBDCOpportunity.DestinationAPI,
                Image = pBDCOpportunity.Image,
                Implementation = pBDCOpportunity.Implementation,
                Instructions = pBDCOpportunity.Instructions,
                OpportunityID = pBDCOpportunity.OpportunityID,
                Title = pBDCOpportunity.Title,
                URL = pBDCOpportunity.URL,
                VenueID = pBDCOpportunity.VenueID,
            };
            // Fresh SPMS2CRS list, so the outgoing Categories is never null.
            value.Categories = new List<SPMS2CRS.BDCOppCategory>();

            // Same guard as inbound: a null or empty local Categories leaves the outgoing list
            // empty.
            if (!SdlUtils.SdlCache.ListIsNullOrEmpty(pBDCOpportunity.Categories))
            {
                for (int i = 0; i < pBDCOpportunity.Categories.Count; i++)
                {
                    // Creates SPMS2CRS.BDCOppCategory objects with only CategoryName, so any other
                    // members that type may have stay at their defaults.
                    value.Categories.Add(new SPMS2CRS.BDCOppCategory() { CategoryName = pBDCOpportunity.Categories[i].CategoryName });
                }
            }
            // Returns the outgoing opportunity in source order for categories.
            return value;
        }
    }

    /// <summary>
    /// A discount defined for a channel property. It has no nested collections, so both Map
    /// overloads are single initializers.
    /// </summary>
    public class ChannelDiscount
    {
        public int ChannelPropertyID { get; set; }
        public int DiscountID { get; set; }
        public int VenueID { get; set; }
        public String Name { get; set; }
        public String Type { get; set; }
        public String Category { get; set; }
        /// <summary>
        /// Seasonal and IsActive are non-nullable, so an unset flag reads false.
        /// </summary>
        public Boolean Seasonal { get; set; }
        public Boolean IsActive { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// StartDate and EndDate are plain DateTime, so an unset date reads DateTime.MinValue.
        /// Nothing here checks that StartDate precedes EndDate.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Integer threshold copied unchanged in both directions; no range is enforced here.
        /// </summary>
        public int Threshold { get; set; }

        /// <summary>
        /// Inbound copy of all twelve discount members into a new local object.
        /// </summary>
        public static ChannelDiscount Map(SPMS2CRS.ChannelDiscount pChannelDiscount)
        {
            return new ChannelDiscount
            {
                Amount = pChannelDiscount.Amount,
                ChannelPropertyID = pChannelDiscount.ChannelPropertyID,
                DiscountID = pChannelDiscount.DiscountID,
                EndDate = pChannelDiscount.EndDate,
                IsActive = pChannelDiscount.IsActive,
                Name = pChannelDiscount.Name,
                Seasonal = pChannelDiscount.Seasonal,
                StartDate = pChannelDiscount.StartDate,
                Type = pChannelDiscount.Type,
                Category = pChannelDiscount.Category,
                VenueID = pChannelDiscount.VenueID,
                Threshold = pChannelDiscount.Threshold
            };
        }
        /// <summary>
        /// Outbound copy of the same twelve members; the member list matches the inbound overload
        /// one for one.
        /// </summary>
        public static SPMS2CRS.ChannelDiscount Map(ChannelDiscount pChannelDiscount)
        {
            return new SPMS2CRS.ChannelDiscount
            {
                Amount = pChannelDiscount.Amount,
                ChannelPropertyID = pChannelDiscount.ChannelPropertyID,
                DiscountID = pChannelDiscount.DiscountID,
                EndDate = pChannelDiscount.EndDate,
                IsActive = pChannelDiscount.IsActive,
                Name = pChannelDiscount.Name,
                Seasonal = pChannelDiscount.Seasonal,
                StartDate = pChannelDiscount.StartDate,
                Type = pChannelDiscount.Type,
                Category = pChannelDiscount.Category,
                VenueID = pChannelDiscount.VenueID,
                Threshold = pChannelDiscount.Threshold
            };
        }
    }

    /// <summary>
    /// Localised text for a room type, keyed by Locale. Every member is a string, and both Map
    /// overloads copy all ten.
    /// </summary>
    public class RoomTypeDescription
    {
        public String Name { get; set; }
        /// <summary>
        /// Carried as is; no format is checked or normalised here, so one room type may have
        /// several descriptions that differ only by this value.
        /// </summary>
        public String Locale { get; set; }
        public String Summary { get; set; }
        public String Access { get; set; }
        public String Interaction { get; set; }
        public String NeighborOverview { get; set; }
        public String Notes { get; set; }
        public String Space { get; set; }
        public String Transit { get; set; }
        public String HouseRules { get; set; }

        /// <summary>
        /// Builds the local description from the SPMS2CRS one; null strings stay null.
        /// </summary>
        public  static RoomTypeDescription Map(SPMS2CRS.RoomTypeDescription pRoomTypeDescription)
        {
            return new RoomTypeDescription
            {
                Name = pRoomTypeDescription.Name,
                Locale = pRoomTypeDescription.Locale,
                Summary = pRoomTypeDescription.Summary,
                Access = pRoomTypeDescription.Access,
                HouseRules = pRoomTypeDescription.HouseRules,
                Interaction = pRoomTypeDescription.Interaction,
                NeighborOverview = pRoomTypeDescription.NeighborOverview,
                Notes = pRoomTypeDescription.Notes,
                Space = pRoomTypeDescription.Space,
                Transit = pRoomTypeDescription.Transit                
            };
        }
        /// <summary>
        /// Reverse mapping with the same ten assignments, so a round trip returns the same string
        /// values.
        /// </summary>
        public  static SPMS2CRS.RoomTypeDescription Map(RoomTypeDescription pRoomTypeDescription)
        {
            return new SPMS2CRS.RoomTypeDescription
            {
                Name = pRoomTypeDescription.Name,
                Locale = pRoomTypeDescription.Locale,
                Summary = pRoomTypeDescription.Summary,
                Access = pRoomTypeDescription.Access,
                HouseRules = pRoomTypeDescription.HouseRules,
                Interaction = pRoomTypeDescription.Interaction,
                NeighborOverview = pRoomTypeDescription.NeighborOverview,
                Notes = pRoomTypeDescription.Notes,
                Space = pRoomTypeDescription.Space,
                Transit = pRoomTypeDescription.Transit                
            };
        }
    }

    /// <summary>
    /// A type and details text pair describing what a guest can expect from a room type; both Map
    /// overloads copy the two strings.
    /// </summary>
    public  class RoomTypeExpectation
    {
        public String Type { get; set; }
        public String Details { get; set; }


        /// <summary>
        /// Inbound: new local expectation with Type and Details copied.
        /// </summary>
        public static RoomTypeExpectation Map(SPMS2CRS.RoomTypeExpectation pRoomTypeExpectation)
        {
            return new RoomTypeExpectation
            {
                Type = pRoomTypeExpectation.Type,
                Details = pRoomTypeExpectation.Details
            };
        }
        /// <summary>
        /// Outbound: new SPMS2CRS expectation with the same two strings.
        /// </summary>
        public static SPMS2CRS.RoomTypeExpectation Map(RoomTypeExpectation pRoomTypeExpectation)
        {
            return new SPMS2CRS.RoomTypeExpectation
            {
                Type = pRoomTypeExpectation.Type,
                Details = pRoomTypeExpectation.Details
            };
        }
    }

    /// <summary>
    /// A special offer linking a channel, a venue, a special and a rate name, with a validity
    /// period and voucher text. Only a conversion from the SPMS2CRS type is defined here.
    /// </summary>
    public class SdlChannelVenueSpecial
    {
        public int ChannelVenueSpecialID { get; set; }
        public int ChannelID { get; set; }
        public int SpecialID { get; set; }
        public int VenueID { get; set; }
        /// <summary>
        /// Typed as object, so whatever runtime type the source holds passes through Map unchanged,
        /// and callers must cast before use.
        /// </summary>
        public object Value1 { get; set; }
        public object Value2 { get; set; }
        public string Voucher { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Plain DateTime, so an unset period reads DateTime.MinValue; no ordering between
        /// StartDate and EndDate is enforced.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int RateNameID { get; set; }

        /// <summary>
        /// Builds the local special from the SPMS2CRS one by copying all eleven members in a single
        /// initializer.
        /// </summary>
        public static SdlChannelVenueSpecial Map(SPMS2CRS.SdlChannelVenueSpecial pChannelVenueSpecial)
        {
            // Value1 and Value2 are assigned as object references, so the result refers to the
            // same objects as the source.
            return new SdlChannelVenueSpecial
            {
                ChannelID = pChannelVenueSpecial.ChannelID,
                ChannelVenueSpecialID = pChannelVenueSpecial.ChannelVenueSpecialID,
                Description = pChannelVenueSpecial.Description,
                EndDate = pChannelVenueSpecial.EndDate,
                RateNameID = pChannelVenueSpecial.RateNameID,
                SpecialID = pChannelVenueSpecial.SpecialID,
                StartDate = pChannelVenueSpecial.StartDate,
                Value1 = pChannelVenueSpecial.Value1,
                Value2 = pChannelVenueSpecial.Value2,
                VenueID = pChannelVenueSpecial.VenueID,
                Voucher = pChannelVenueSpecial.Voucher
            };
        }

    }
   
}
