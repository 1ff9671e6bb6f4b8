/*
 * Gathers, for one named variant of a listing, the accessory candidates chosen for each profile,
 * union element, bracket, clamp, screw, anchor and thermostop slot, and reports changes to them
 * through INotifyPropertyChanged. The public constructor stores the caller's accessory list, sets
 * the variant and the thermostop default, then fills each slot by handing the system configuration
 * and the half-built instance to a matching factory on ListingSettingsContainer.CompanySettings.
 * Slot setters are private and called only from that constructor, so slots are fixed once it
 * returns, while Variant and UseThermostop stay writable. GetProfileByCut picks a profile slot
 * from a cut type, and ByType filters the stored accessory list by its type string.
 */
namespace Brimeto.faCADes_lib {

    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Brimeto.faCADes_lib.View;

    /// <summary>
    /// Implements INotifyPropertyChanged by hand: every setter compares the new value with the old
    /// first and raises PropertyChanged only on a real change, naming the property through nameof
    /// so the event argument follows the property's name if it is renamed.
    /// </summary>
    public class ListingVariantSettings : System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Hides the field from debugger variable windows so only the matching public property
        /// shows there; the same attribute sits on every private field of this class except
        /// accessories.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string variant;
        /// <summary>
        /// Holds the caller's list itself, not a copy: the constructor stores the reference, so
        /// items the caller adds or removes later show up in AllAccessories and ByType. It is the
        /// one field left visible in the debugger.
        /// </summary>
        List<ListingAccessory> accessories;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates hplPProfile;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates hplTIProfile;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates hplTSProfile;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates lProfile;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates jProfile;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates tProfile;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates squareProfile;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates verticalUnionElement;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates horizontalUnionElement;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates slabBracket;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates wallBracket;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates supportBracket;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates wallHoleBracket;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates supportHoleBracket;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates clampSharedMiddle;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates clampSharedStopTop;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates clampSharedStopBottom;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates clampSingleMiddle;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates clampSingleStopTop;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates clampSingleStopBottom;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates verticalUnionElementAnchor;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates horizontalUnionElementAnchor;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates slabBracketAnchor;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates wallBracketAnchor;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates supportBracketAnchor;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates wallBracketHoleAnchor;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates supportBracketHoleAnchor;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates verticalUnionElementScrews;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates horizontalUnionElementScrews;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates slabBracketScrews;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates wallBracketScrews;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates supportBracketScrews;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates wallBracketHoleScrews;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates supportBracketHoleScrews;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates clampScrews;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates verticalUnionElementThermostop;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates horizontalUnionElementThermostop;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates slabBracketThermostop;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates wallBracketThermostop;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates supportBracketThermostop;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates wallBracketHoleThermostop;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ListingAccessoryCandidates supportBracketHoleThermostop;
        /// <summary>
        /// Starts false, then takes CompanySettings.DefaultUseThermoStops in the constructor before
        /// any slot factory runs, so those factories can read the company default through
        /// UseThermostop.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        bool useThermostop;

        /// <summary>
        /// The field target puts NonSerialized on the event's delegate field, so subscribers such
        /// as views are left out when an instance goes through a formatter that honours that
        /// attribute.
        /// </summary>
        [field: System.NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Leaves every field at its default: null variant, null accessory list, null slots and
        /// false for useThermostop. Being private, it can only be called from inside this class.
        /// </summary>
        private ListingVariantSettings() {
        }

        /// <summary>
        /// The null-conditional call reads the delegate once, so with no subscribers nothing
        /// happens, and a handler removed between the check and the call cannot cause a
        /// NullReferenceException. Protected so derived classes can raise notifications for their
        /// own properties.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }

        public string Variant {
            get {
                return this.variant;
            }
            set {
                // Ordinal comparison: "A" and "a" count as different and raise events, while null
                // replaced by null, or the same text again, returns without notifying anyone.
                if (System.String.Equals(this.variant, value, System.StringComparison.Ordinal))
                    return;
                this.variant = value;
                // VariantTitle has no field of its own, so this setter is the only place that
                // tells bindings to re-read it; its notice is raised before the one for Variant,
                // so handlers see the title change first.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(VariantTitle)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Variant)));
            }
        }

        /// <summary>
        /// Computed on each read rather than stored. Null, empty or whitespace-only text such as "
        /// " gives Texts.ListingVariantTitleMain; any other value, say "B", is passed as the single
        /// format argument to String.Format with the Texts.ListingVariantTitle pattern.
        /// </summary>
        public string VariantTitle {
            get {
                return System.String.IsNullOrWhiteSpace(this.Variant)
                    ? Texts.ListingVariantTitleMain
                    : System.String.Format(Texts.ListingVariantTitle, this.Variant);
            }
        }

        /// <summary>
        /// Order matters: accessories, Variant and UseThermostop are set first, so every factory
        /// below, which receives this half-built instance, can already read them, for example
        /// through ByType or UseThermostop. Slot properties are still null while earlier factories
        /// run, so a factory that reads other slots from this instance finds only those assigned
        /// above its own line. Neither system nor accessories is checked for null here.
        /// </summary>
        public ListingVariantSettings(
            SystemConfiguration system,
            string variant,
            System.Collections.Generic.List<ListingAccessory> accessories
        ) {
            // A null list is not rejected here; AllAccessories would then return null and ByType
            // would throw ArgumentNullException from Where.
            this.accessories = accessories;
            // Going through the setter raises VariantTitle and Variant notices, but
            // PropertyChanged has no subscriber yet because this instance has not been handed out;
            // a null variant leaves the field null and raises nothing.
            this.Variant = variant;
            // Set before the slot factories, so thermostop-related choices made below can see the
            // company default rather than false.
            this.UseThermostop = ListingSettingsContainer.CompanySettings.DefaultUseThermoStops;
            // From here each slot gets the result of one CompanySettings factory; passing this
            // lets a factory read the values set above or subscribe to PropertyChanged, in which
            // case later assignments in this constructor reach it. A factory returning null leaves
            // its slot null without an event, because object.Equals(null, null) is true.
            this.HPL_P_Profile = ListingSettingsContainer.CompanySettings.HPL_P_Profiles(system, this);
            this.HPL_TI_Profile = ListingSettingsContainer.CompanySettings.HPL_TI_Profiles(system, this);
            this.HPL_TS_Profile = ListingSettingsContainer.CompanySettings.HPL_TS_Profiles(system, this);
            this.T_Profile = ListingSettingsContainer.CompanySettings.T_Profiles(system, this);
            this.L_Profile = ListingSettingsContainer.CompanySettings.L_Profiles(system, this);
            this.J_Profile = ListingSettingsContainer.CompanySettings.J_Profiles(system, this);
            this.Square_Profile = ListingSettingsContainer.CompanySettings.Square_Profiles(system, this);
            // Union element slots come after all profile slots, so their factories can read any
            // profile already chosen on this instance.
            this.Vertical_Union_Element =
                ListingSettingsContainer.CompanySettings.Vertical_Union_Elements(system, this);
            this.Horizontal_Union_Element =
                ListingSettingsContainer.CompanySettings.Horizontal_Union_Elements(system, this);
            // Bracket slots: the hole variants are filled right after the plain wall and support
            // brackets.
            this.Slab_Bracket = ListingSettingsContainer.CompanySettings.Slab_Brackets(system, this);
            this.Wall_Bracket = ListingSettingsContainer.CompanySettings.Wall_Brackets(system, this);
            this.Support_Bracket = ListingSettingsContainer.CompanySettings.Support_Brackets(system, this);
            this.Wall_Hole_Bracket = ListingSettingsContainer.CompanySettings.Wall_Hole_Brackets(system, this);
            this.Support_Hole_Bracket = ListingSettingsContainer.CompanySettings.Support_Hole_Brackets(system, this);
            // The single clamps are filled before the shared ones, the reverse of the property
            // declaration order; that order only matters to factories that read this instance.
            this.Clamp_Single_Middle = ListingSettingsContainer.CompanySettings.Clamp_Single_Middle(system, this);
            this.Clamp_Single_Stop_Top = ListingSettingsContainer.CompanySettings.Clamp_Single_Stop_Top(system, this);
            this.Clamp_Single_Stop_Bottom = ListingSettingsContainer.CompanySettings.Clamp_Single_Stop_Bottom(system, this);
            this.Clamp_Shared_Middle = ListingSettingsContainer.CompanySettings.Clamp_Shared_Middle(system, this);
            this.Clamp_Shared_Stop_Top = ListingSettingsContainer.CompanySettings.Clamp_Shared_Stop_Top(system, this);
            this.Clamp_Shared_Stop_Bottom = ListingSettingsContainer.CompanySettings.Clamp_Shared_Stop_Bottom(system, this);

            // Screws slots are filled only after every part slot above, so a screws factory
            // reading this instance finds all parts already set.
            this.Vertical_Union_Element_Screws =
                ListingSettingsContainer.CompanySettings.Vertical_Union_Element_Screws(system, this);
            this.Horizontal_Union_Element_Screws =
                ListingSettingsContainer.CompanySettings.Horizontal_Union_Element_Screws(system, this);
            this.Slab_Bracket_Screws = ListingSettingsContainer.CompanySettings.Slab_Bracket_Screws(system, this);
            this.Wall_Bracket_Screws = ListingSettingsContainer.CompanySettings.Wall_Bracket_Screws(system, this);
            this.Wall_Bracket_Hole_Screws =
                ListingSettingsContainer.CompanySettings.Wall_Bracket_Hole_Screws(system, this);
            this.Support_Bracket_Screws = ListingSettingsContainer.CompanySettings.Support_Bracket_Screws(system, this);
            this.Support_Bracket_Hole_Screws =
                ListingSettingsContainer.CompanySettings.Support_Bracket_Hole_Screws(system, this);


            // One screws slot serves all six clamp slots, unlike union elements and brackets,
            // which each get their own screws slot.
            this.Clamp_Screws = ListingSettingsContainer.CompanySettings.Clamp_Screws(system, this);


            // Anchors cover union elements and brackets only; clamps have no anchor slot. These
            // run after the screws factories, so screws are already set when an anchor factory
            // reads this instance.
            this.Vertical_Union_Element_Anchor =
                ListingSettingsContainer.CompanySettings.Vertical_Union_Element_Anchors(system, this);
            this.Horizontal_Union_Element_Anchor =
                ListingSettingsContainer.CompanySettings.Horizontal_Union_Element_Anchors(system, this);
            this.Slab_Bracket_Anchor = ListingSettingsContainer.CompanySettings.Slab_Bracket_Anchors(system, this);
            this.Wall_Bracket_Anchor = ListingSettingsContainer.CompanySettings.Wall_Bracket_Anchors(system, this);
            this.Wall_Bracket_Hole_Anchor =
                ListingSettingsContainer.CompanySettings.Wall_Bracket_Hole_Anchors(system, this);
            this.Support_Bracket_Anchor =
                ListingSettingsContainer.CompanySettings.Support_Bracket_Anchors(system, this);
            this.Support_Bracket_Hole_Anchor =
                ListingSettingsContainer.CompanySettings.Support_Bracket_Hole_Anchors(system, this);


            // Thermostop slots are filled whatever UseThermostop holds; this constructor does not
            // branch on the flag, so any dependence on it lies inside the factories.
            this.Vertical_Union_Element_Thermostop =
                ListingSettingsContainer.CompanySettings.Vertical_Union_Element_Thermostops(system, this);
            this.Horizontal_Union_Element_Thermostop =
                ListingSettingsContainer.CompanySettings.Horizontal_Union_Element_Thermostops(system, this);
            this.Slab_Bracket_Thermostop =
                ListingSettingsContainer.CompanySettings.Slab_Bracket_Thermostops(system, this);
            this.Wall_Bracket_Thermostop =
                ListingSettingsContainer.CompanySettings.Wall_Bracket_Thermostops(system, this);
            this.Wall_Bracket_Hole_Thermostop =
                ListingSettingsContainer.CompanySettings.Wall_Bracket_Hole_Thermostops(system, this);
            this.Support_Bracket_Thermostop =
                ListingSettingsContainer.CompanySettings.Support_Bracket_Thermostops(system, this);
            this.Support_Bracket_Hole_Thermostop =
                ListingSettingsContainer.CompanySettings.Support_Bracket_Hole_Thermostops(system, this);
        }

        /// <summary>
        /// Filters lazily: the predicate runs each time the result is enumerated, against the list
        /// as it is at that moment. The match uses string ==, which is ordinal and case-sensitive,
        /// so "Screw" does not match "screw", and a null type matches only accessories whose
        /// AccessoryType is null. No match gives an empty sequence, not null.
        /// </summary>
        internal IEnumerable<ListingAccessory> ByType(string type) {
            return this.AllAccessories.Where(a => a.AccessoryType == type);
        }

        /// <summary>
        /// AsEnumerable hands back the stored list typed as IEnumerable without copying, so
        /// enumeration sees its current contents, and changing the list during an enumeration makes
        /// List's enumerator throw InvalidOperationException. Internal limits it to this assembly.
        /// </summary>
        internal IEnumerable<ListingAccessory> AllAccessories {
            get {
                return this.accessories.AsEnumerable();
            }
        }


        /// <summary>
        /// Maps seven cut types to their profile slots; any other value, including a numeric value
        /// cast to ProfileCutType with no named member, falls back to L_Profile. Example:
        /// ProfileCutType.J gives J_Profile, while an unnamed value gives L_Profile. The result is
        /// null if the matching slot's factory returned null.
        /// </summary>
        public ListingAccessoryCandidates GetProfileByCut(ProfileCutType profileCutType) {
            switch (profileCutType) {
                case ProfileCutType.HPL_P:
                    return this.HPL_P_Profile;
                case ProfileCutType.HPL_TI:
                    return this.HPL_TI_Profile;
                case ProfileCutType.HPL_TS:
                    return this.HPL_TS_Profile;
                case ProfileCutType.J:
                    return this.J_Profile;
                case ProfileCutType.L:
                    return this.L_Profile;
                case ProfileCutType.T:
                    return this.T_Profile;
                case ProfileCutType.Square:
                    return this.Square_Profile;
                default:
                    return this.L_Profile;
            }
        }


        /// <summary>
        /// object.Equals treats two nulls as equal and otherwise defers to the candidates' own
        /// Equals, so an equal but distinct object is not stored and raises nothing. The setter is
        /// private and called only from the constructor, so this slot, like every slot below, stays
        /// fixed after construction; the same compare-assign-notify pattern repeats for each.
        /// </summary>
        public ListingAccessoryCandidates HPL_P_Profile {
            get => this.hplPProfile;
            private set {
                if (object.Equals(this.hplPProfile, value))
                    return;
                this.hplPProfile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(HPL_P_Profile)));
            }
        }

        /// <summary>
        /// GetProfileByCut returns this slot for ProfileCutType.HPL_TI; it is filled by
        /// CompanySettings.HPL_TI_Profiles.
        /// </summary>
        public ListingAccessoryCandidates HPL_TI_Profile {
            get => this.hplTIProfile;
            private set {
                if (object.Equals(this.hplTIProfile, value))
                    return;
                this.hplTIProfile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(HPL_TI_Profile)));
            }
        }

        /// <summary>
        /// GetProfileByCut returns this slot for ProfileCutType.HPL_TS; it is filled right after
        /// HPL_TI_Profile in the constructor.
        /// </summary>
        public ListingAccessoryCandidates HPL_TS_Profile {
            get => this.hplTSProfile;
            private set {
                if (object.Equals(this.hplTSProfile, value))
                    return;
                this.hplTSProfile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(HPL_TS_Profile)));
            }
        }


        /// <summary>
        /// Besides ProfileCutType.L, GetProfileByCut also returns this slot for any cut type it
        /// does not list, so a null here surfaces for those cut types too.
        /// </summary>
        public ListingAccessoryCandidates L_Profile {
            get => this.lProfile;
            private set {
                if (object.Equals(this.lProfile, value))
                    return;
                this.lProfile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(L_Profile)));
            }
        }

        /// <summary>
        /// Filled after L_Profile in the constructor although declared after it here too;
        /// GetProfileByCut returns it for ProfileCutType.J.
        /// </summary>
        public ListingAccessoryCandidates J_Profile {
            get => this.jProfile;
            private set {
                if (object.Equals(this.jProfile, value))
                    return;
                this.jProfile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(J_Profile)));
            }
        }

        /// <summary>
        /// The constructor fills this slot before L_Profile and J_Profile, so of the three only
        /// this one is already set while their factories run.
        /// </summary>
        public ListingAccessoryCandidates T_Profile {
            get => this.tProfile;
            private set {
                if (object.Equals(this.tProfile, value))
                    return;
                this.tProfile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(T_Profile)));
            }
        }

        /// <summary>
        /// Last profile slot filled; GetProfileByCut returns it for ProfileCutType.Square.
        /// </summary>
        public ListingAccessoryCandidates Square_Profile {
            get => this.squareProfile;
            private set {
                if (object.Equals(this.squareProfile, value))
                    return;
                this.squareProfile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Square_Profile)));
            }
        }


        /// <summary>
        /// Each union element slot has matching anchor, screws and thermostop slots further down,
        /// filled after it in the constructor.
        /// </summary>
        public ListingAccessoryCandidates Vertical_Union_Element {
            get => this.verticalUnionElement;
            private set {
                if (object.Equals(this.verticalUnionElement, value))
                    return;
                this.verticalUnionElement = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Vertical_Union_Element)));
            }
        }

        /// <summary>
        /// Filled right after Vertical_Union_Element; its anchor, screws and thermostop
        /// counterparts carry the Horizontal_Union_Element prefix.
        /// </summary>
        public ListingAccessoryCandidates Horizontal_Union_Element {
            get => this.horizontalUnionElement;
            private set {
                if (object.Equals(this.horizontalUnionElement, value))
                    return;
                this.horizontalUnionElement = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Horizontal_Union_Element)));
            }
        }


        /// <summary>
        /// Slab_Bracket, Wall_Bracket and Support_Bracket each pair with anchor, screws and
        /// thermostop slots of the same prefix.
        /// </summary>
        public ListingAccessoryCandidates Slab_Bracket {
            get => this.slabBracket;
            private set {
                if (object.Equals(this.slabBracket, value))
                    return;
                this.slabBracket = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Slab_Bracket)));
            }
        }

        /// <summary>
        /// Its counterparts are Wall_Bracket_Anchor, Wall_Bracket_Screws and
        /// Wall_Bracket_Thermostop, all filled later in the constructor.
        /// </summary>
        public ListingAccessoryCandidates Wall_Bracket {
            get => this.wallBracket;
            private set {
                if (object.Equals(this.wallBracket, value))
                    return;
                this.wallBracket = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Wall_Bracket)));
            }
        }

        /// <summary>
        /// Its counterparts are Support_Bracket_Anchor, Support_Bracket_Screws and
        /// Support_Bracket_Thermostop.
        /// </summary>
        public ListingAccessoryCandidates Support_Bracket {
            get => this.supportBracket;
            private set {
                if (object.Equals(this.supportBracket, value))
                    return;
                this.supportBracket = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Support_Bracket)));
            }
        }

        /// <summary>
        /// Its related slots are named Wall_Bracket_Hole_* rather than Wall_Hole_Bracket_*, so
        /// search for both spellings when tracing this bracket.
        /// </summary>
        public ListingAccessoryCandidates Wall_Hole_Bracket {
            get => this.wallHoleBracket;
            private set {
                if (object.Equals(this.wallHoleBracket, value))
                    return;
                this.wallHoleBracket = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Wall_Hole_Bracket)));
            }
        }

        /// <summary>
        /// As with the wall hole bracket, its related slots are named Support_Bracket_Hole_*.
        /// </summary>
        public ListingAccessoryCandidates Support_Hole_Bracket {
            get => this.supportHoleBracket;
            private set {
                if (object.Equals(this.supportHoleBracket, value))
                    return;
                this.supportHoleBracket = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Support_Hole_Bracket)));
            }
        }

        /// <summary>
        /// Six clamp slots follow: shared and single, each with middle, stop top and stop bottom;
        /// all six share the one Clamp_Screws slot and have no anchor or thermostop slot.
        /// </summary>
        public ListingAccessoryCandidates Clamp_Shared_Middle {
            get => this.clampSharedMiddle;
            private set {
                if (object.Equals(this.clampSharedMiddle, value))
                    return;
                this.clampSharedMiddle = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Clamp_Shared_Middle)));
            }
        }

        /// <summary>
        /// Filled by CompanySettings.Clamp_Shared_Stop_Top after all single clamp slots.
        /// </summary>
        public ListingAccessoryCandidates Clamp_Shared_Stop_Top {
            get => this.clampSharedStopTop;
            private set {
                if (object.Equals(this.clampSharedStopTop, value))
                    return;
                this.clampSharedStopTop = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Clamp_Shared_Stop_Top)));
            }
        }

        /// <summary>
        /// Last clamp slot the constructor fills, so its factory can read every other clamp slot
        /// already set.
        /// </summary>
        public ListingAccessoryCandidates Clamp_Shared_Stop_Bottom {
            get => this.clampSharedStopBottom;
            private set {
                if (object.Equals(this.clampSharedStopBottom, value))
                    return;
                this.clampSharedStopBottom = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Clamp_Shared_Stop_Bottom)));
            }
        }

        /// <summary>
        /// The constructor fills the single clamps first, so while this factory runs every shared
        /// clamp slot is still null.
        /// </summary>
        public ListingAccessoryCandidates Clamp_Single_Middle {
            get => this.clampSingleMiddle;
            private set {
                if (object.Equals(this.clampSingleMiddle, value))
                    return;
                this.clampSingleMiddle = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Clamp_Single_Middle)));
            }
        }

        /// <summary>
        /// Filled between Clamp_Single_Middle and Clamp_Single_Stop_Bottom in the constructor.
        /// </summary>
        public ListingAccessoryCandidates Clamp_Single_Stop_Top {
            get => this.clampSingleStopTop;
            private set {
                if (object.Equals(this.clampSingleStopTop, value))
                    return;
                this.clampSingleStopTop = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Clamp_Single_Stop_Top)));
            }
        }

        /// <summary>
        /// Filled after the other two single clamp slots, before any shared clamp slot.
        /// </summary>
        public ListingAccessoryCandidates Clamp_Single_Stop_Bottom {
            get => this.clampSingleStopBottom;
            private set {
                if (object.Equals(this.clampSingleStopBottom, value))
                    return;
                this.clampSingleStopBottom = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Clamp_Single_Stop_Bottom)));
            }
        }


        /// <summary>
        /// Anchor slots are filled after the screws slots, so an anchor factory reading this
        /// instance already finds screws set.
        /// </summary>
        public ListingAccessoryCandidates Vertical_Union_Element_Anchor {
            get => this.verticalUnionElementAnchor;
            private set {
                if (object.Equals(this.verticalUnionElementAnchor, value))
                    return;
                this.verticalUnionElementAnchor = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Vertical_Union_Element_Anchor)));
            }
        }

        /// <summary>
        /// Counterpart of Horizontal_Union_Element, filled right after the vertical union element
        /// anchor.
        /// </summary>
        public ListingAccessoryCandidates Horizontal_Union_Element_Anchor {
            get => this.horizontalUnionElementAnchor;
            private set {
                if (object.Equals(this.horizontalUnionElementAnchor, value))
                    return;
                this.horizontalUnionElementAnchor = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Horizontal_Union_Element_Anchor)));
            }
        }


        /// <summary>
        /// Anchor for Slab_Bracket; filled before any wall or support anchor.
        /// </summary>
        public ListingAccessoryCandidates Slab_Bracket_Anchor {
            get => this.slabBracketAnchor;
            private set {
                if (object.Equals(this.slabBracketAnchor, value))
                    return;
                this.slabBracketAnchor = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Slab_Bracket_Anchor)));
            }
        }

        /// <summary>
        /// Anchor for Wall_Bracket; the constructor fills it before the wall hole anchor, the same
        /// order as the screws.
        /// </summary>
        public ListingAccessoryCandidates Wall_Bracket_Anchor {
            get => this.wallBracketAnchor;
            private set {
                if (object.Equals(this.wallBracketAnchor, value))
                    return;
                this.wallBracketAnchor = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Wall_Bracket_Anchor)));
            }
        }

        /// <summary>
        /// The constructor fills this after Wall_Bracket_Hole_Anchor, though it is declared before
        /// it here.
        /// </summary>
        public ListingAccessoryCandidates Support_Bracket_Anchor {
            get => this.supportBracketAnchor;
            private set {
                if (object.Equals(this.supportBracketAnchor, value))
                    return;
                this.supportBracketAnchor = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Support_Bracket_Anchor)));
            }
        }

        /// <summary>
        /// Anchor for Wall_Hole_Bracket despite the different word order in the name.
        /// </summary>
        public ListingAccessoryCandidates Wall_Bracket_Hole_Anchor {
            get => this.wallBracketHoleAnchor;
            private set {
                if (object.Equals(this.wallBracketHoleAnchor, value))
                    return;
                this.wallBracketHoleAnchor = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Wall_Bracket_Hole_Anchor)));
            }
        }

        /// <summary>
        /// Anchor for Support_Hole_Bracket; last anchor slot filled in the constructor.
        /// </summary>
        public ListingAccessoryCandidates Support_Bracket_Hole_Anchor {
            get => this.supportBracketHoleAnchor;
            private set {
                if (object.Equals(this.supportBracketHoleAnchor, value))
                    return;
                this.supportBracketHoleAnchor = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Support_Bracket_Hole_Anchor)));
            }
        }

        /// <summary>
        /// Screws factories run before the anchor and thermostop factories, so a screws factory
        /// reading this instance finds part slots set but anchors and thermostops still null.
        /// </summary>
        public ListingAccessoryCandidates Vertical_Union_Element_Screws {
            get => this.verticalUnionElementScrews;
            private set {
                if (object.Equals(this.verticalUnionElementScrews, value))
                    return;
                this.verticalUnionElementScrews = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Vertical_Union_Element_Screws)));
            }
        }

        /// <summary>
        /// Screws for Horizontal_Union_Element, filled right after the vertical ones.
        /// </summary>
        public ListingAccessoryCandidates Horizontal_Union_Element_Screws {
            get => this.horizontalUnionElementScrews;
            private set {
                if (object.Equals(this.horizontalUnionElementScrews, value))
                    return;
                this.horizontalUnionElementScrews = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Horizontal_Union_Element_Screws)));
            }
        }


        /// <summary>
        /// Screws for Slab_Bracket; the first bracket screws slot the constructor fills.
        /// </summary>
        public ListingAccessoryCandidates Slab_Bracket_Screws {
            get => this.slabBracketScrews;
            private set {
                if (object.Equals(this.slabBracketScrews, value))
                    return;
                this.slabBracketScrews = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Slab_Bracket_Screws)));
            }
        }

        /// <summary>
        /// Screws for Wall_Bracket, filled just before Wall_Bracket_Hole_Screws.
        /// </summary>
        public ListingAccessoryCandidates Wall_Bracket_Screws {
            get => this.wallBracketScrews;
            private set {
                if (object.Equals(this.wallBracketScrews, value))
                    return;
                this.wallBracketScrews = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Wall_Bracket_Screws)));
            }
        }

        /// <summary>
        /// The constructor fills this after Wall_Bracket_Hole_Screws, so that slot is already set
        /// when this factory runs.
        /// </summary>
        public ListingAccessoryCandidates Support_Bracket_Screws {
            get => this.supportBracketScrews;
            private set {
                if (object.Equals(this.supportBracketScrews, value))
                    return;
                this.supportBracketScrews = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Support_Bracket_Screws)));
            }
        }

        /// <summary>
        /// Screws for Wall_Hole_Bracket despite the different word order in the name.
        /// </summary>
        public ListingAccessoryCandidates Wall_Bracket_Hole_Screws {
            get => this.wallBracketHoleScrews;
            private set {
                if (object.Equals(this.wallBracketHoleScrews, value))
                    return;
                this.wallBracketHoleScrews = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Wall_Bracket_Hole_Screws)));
            }
        }

        /// <summary>
        /// Screws for Support_Hole_Bracket, filled right after Support_Bracket_Screws.
        /// </summary>
        public ListingAccessoryCandidates Support_Bracket_Hole_Screws {
            get => this.supportBracketHoleScrews;
            private set {
                if (object.Equals(this.supportBracketHoleScrews, value))
                    return;
                this.supportBracketHoleScrews = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Support_Bracket_Hole_Screws)));
            }
        }

        /// <summary>
        /// Filled after every bracket screws slot and before the anchors; the only screws slot not
        /// tied to a single part slot.
        /// </summary>
        public ListingAccessoryCandidates Clamp_Screws {
            get => this.clampScrews;
            private set {
                if (object.Equals(this.clampScrews, value))
                    return;
                this.clampScrews = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Clamp_Screws)));
            }
        }

        /// <summary>
        /// Thermostop slots are set last and do not change when UseThermostop is toggled later,
        /// since nothing outside the constructor writes them.
        /// </summary>
        public ListingAccessoryCandidates Vertical_Union_Element_Thermostop {
            get => this.verticalUnionElementThermostop;
            private set {
                if (object.Equals(this.verticalUnionElementThermostop, value))
                    return;
                this.verticalUnionElementThermostop = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Vertical_Union_Element_Thermostop)));
            }
        }

        /// <summary>
        /// Thermostop for Horizontal_Union_Element, filled right after the vertical one.
        /// </summary>
        public ListingAccessoryCandidates Horizontal_Union_Element_Thermostop {
            get => this.horizontalUnionElementThermostop;
            private set {
                if (object.Equals(this.horizontalUnionElementThermostop, value))
                    return;
                this.horizontalUnionElementThermostop = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Horizontal_Union_Element_Thermostop)));
            }
        }


        /// <summary>
        /// Thermostop for Slab_Bracket; the first bracket thermostop the constructor fills.
        /// </summary>
        public ListingAccessoryCandidates Slab_Bracket_Thermostop {
            get => this.slabBracketThermostop;
            private set {
                if (object.Equals(this.slabBracketThermostop, value))
                    return;
                this.slabBracketThermostop = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Slab_Bracket_Thermostop)));
            }
        }

        /// <summary>
        /// Thermostop for Wall_Bracket, filled just before Wall_Bracket_Hole_Thermostop.
        /// </summary>
        public ListingAccessoryCandidates Wall_Bracket_Thermostop {
            get => this.wallBracketThermostop;
            private set {
                if (object.Equals(this.wallBracketThermostop, value))
                    return;
                this.wallBracketThermostop = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Wall_Bracket_Thermostop)));
            }
        }

        /// <summary>
        /// The constructor fills this after Wall_Bracket_Hole_Thermostop, though it is declared
        /// before it here.
        /// </summary>
        public ListingAccessoryCandidates Support_Bracket_Thermostop {
            get => this.supportBracketThermostop;
            private set {
                if (object.Equals(this.supportBracketThermostop, value))
                    return;
                this.supportBracketThermostop = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Support_Bracket_Thermostop)));
            }
        }

        /// <summary>
        /// Thermostop for Wall_Hole_Bracket despite the different word order in the name.
        /// </summary>
        public ListingAccessoryCandidates Wall_Bracket_Hole_Thermostop {
            get => this.wallBracketHoleThermostop;
            private set {
                if (object.Equals(this.wallBracketHoleThermostop, value))
                    return;
                this.wallBracketHoleThermostop = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Wall_Bracket_Hole_Thermostop)));
            }
        }

        /// <summary>
        /// Thermostop for Support_Hole_Bracket; the last slot the constructor fills, so its factory
        /// sees every other slot already set.
        /// </summary>
        public ListingAccessoryCandidates Support_Bracket_Hole_Thermostop {
            get => this.supportBracketHoleThermostop;
            private set {
                if (object.Equals(this.supportBracketHoleThermostop, value))
                    return;
                this.supportBracketHoleThermostop = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Support_Bracket_Hole_Thermostop)));
            }
        }

        /// <summary>
        /// Public setter, unlike the slots: toggling raises PropertyChanged for UseThermostop only,
        /// with no notice for any thermostop slot and no re-run of the factories. Setting the same
        /// value again returns early without an event.
        /// </summary>
        public bool UseThermostop {
            get => this.useThermostop;
            set {
                if (this.useThermostop == value)
                    return;
                this.useThermostop = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(UseThermostop)));
            }
        }
    }
}
