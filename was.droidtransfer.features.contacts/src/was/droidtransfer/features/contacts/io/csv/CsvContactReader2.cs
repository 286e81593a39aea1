/*
 * Turns a CSV file of contacts into VCardContent objects, one for each data row that yields a
 * contact name. ReadContactsAsync reads the header first and passes it, lowercased, to
 * ContactColumnMap. The map records the column position of each single-valued field. It also
 * groups numbered columns such as "email 1 - value" and "email 1 - type" into ValueColumn or
 * AddressColumn entries. Each later row is split into fields, and every mapped position is looked
 * up through CsvParser, so the map must exist before any row is read. Type strings become Location
 * values through GetLocation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using was.std.android.contacts.data;

namespace was.droidtransfer.features.contacts.io.csv {

	/// <summary>
	/// This class provides a method to read the contacts listed in a csv file into vcard contents.
	/// </summary>
	internal class CsvContactReader2 {

		/// <summary>
		/// This method reads the csv file at path. The returned list contains one vcard content for each row of the file that holds a contact name.
		/// </summary>
		/// <param name="path">The path to the file to be parsed.</param>
		/// <returns>A list with vcard contents.</returns>
		internal static async Task<List<VCardContent>?> ReadContactsAsync(string path) {
			using StreamReader reader = new StreamReader(path);
			// The first line is always taken as the header; a missing or blank header gives an
			// empty list rather than null.
			string? headerLine = await reader.ReadLineAsync();
			if (headerLine == null || string.IsNullOrWhiteSpace(headerLine)) return [];
			// Only the header is lowercased, so column names match regardless of case, while row
			// values, including the type fields later passed to GetLocation, keep their case.
			string[] header = CsvParser.SplitFields(headerLine.ToLower());
			ContactColumnMap columns = new ContactColumnMap(header);
			List<VCardContent> contacts = new List<VCardContent>();
			while (!reader.EndOfStream) {
				// A null read is turned into empty text, so the blank-row check skips it.
				string? line = await reader.ReadLineAsync() ?? string.Empty;
				// A quoted field may span several physical lines; keep reading until quotes balance.
				while (CsvParser.HasOpenQuote(line) && !reader.EndOfStream) line += "\n" + await reader.ReadLineAsync();
				// Lines joined for an open quote keep a newline between them; if the stream ends
				// while a quote is still open, the joined text is split as it stands.
				if (!string.IsNullOrWhiteSpace(line)) {
					string[] values = CsvParser.SplitFields(line);
					// The ! operators only silence nullable warnings, so Fn, Note and the extra
					// name parts can still hold null, while family and given names go through
					// GetFieldOrEmpty.
					VCardContent contact = new VCardContent() {
						Fn = CsvParser.GetFieldOrNull(ref values, columns.FormattedNameIndex)!,
						N = new NDefinition(CsvParser.GetFieldOrEmpty(ref values, columns.FamilyNameIndex)!, CsvParser.GetFieldOrEmpty(ref values, columns.NameIndex)!) {
							AdditionalNames = CsvParser.GetFieldOrNull(ref values, columns.AdditionalNamesIndex)!,
							HonorificPrefixes = CsvParser.GetFieldOrNull(ref values, columns.HonorificPrefixIndex)!,
							HonorificSuffixes = CsvParser.GetFieldOrNull(ref values, columns.HonorificSuffixIndex)!
						},
						Note = CsvParser.GetFieldOrNull(ref values, columns.NoteIndex)!
					};
					// A found nickname becomes a one-element list; otherwise Nickname is left
					// unset.
					string? nickname = CsvParser.GetFieldOrNull(ref values, columns.NicknameIndex);
					if (nickname != null) {
						contact.Nickname = new List<string> { nickname };
					}
					// The list is created on the first kept address, so a row without any
					// non-blank email leaves Email null; a group with no type column passes -1 as
					// LocationIndex.
					void AddEmail(ContactColumnMap.ValueColumn column) {
						EmailDefinition email = new EmailDefinition() {
							LocationType = CsvContactReader2.GetLocation(CsvParser.GetFieldOrNull(ref values, column.LocationIndex)!),
							EmailAddress = CsvParser.GetFieldOrNull(ref values, column.ValueIndex)!
						};
						if (!string.IsNullOrWhiteSpace(email.EmailAddress)) {
							(contact.Email ??= new List<EmailDefinition>()).Add(email);
						}
					};
					// Emails follow the order in which groups first appear in the header, not
					// their numbers: with "email 2 - value" before "email 1 - value", the group 2
					// address is added first.
					foreach (var emailColumn in columns.EmailColumns) AddEmail(emailColumn);
					// Mirrors AddEmail for phone numbers, keeping only entries whose number is not
					// blank.
					void AddTel(ContactColumnMap.ValueColumn column) {
						TelDefinition tel = new TelDefinition() {
							LocationType = CsvContactReader2.GetLocation(CsvParser.GetFieldOrNull(ref values, column.LocationIndex)!),
							TelephoneNumber = CsvParser.GetFieldOrNull(ref values, column.ValueIndex)!
						};
						if (!string.IsNullOrWhiteSpace(tel.TelephoneNumber)) {
							(contact.Tel ??= new List<TelDefinition>()).Add(tel);
						}
					};
					foreach (var telColumn in columns.TelColumns) AddTel(telColumn);
					// Each address group becomes an AdrDefinition with an empty label and no geo
					// or physical delivery type, and it is kept only when at least one of its
					// seven text parts is not blank in this row.
					foreach (ContactColumnMap.AddressColumn addressColumn in columns.AddressColumns) {
						Location location = CsvContactReader2.GetLocation(CsvParser.GetFieldOrNull(ref values, addressColumn.LocationIndex)!);
						string label = string.Empty;
						DeliveryTypeGeo geo = DeliveryTypeGeo.None;
						DeliveryTypePhysical physical = DeliveryTypePhysical.None;
						string street = CsvParser.GetFieldOrEmpty(ref values, addressColumn.StreetIndex)!;
						string locality = CsvParser.GetFieldOrEmpty(ref values, addressColumn.LocalityIndex)!;
						string region = CsvParser.GetFieldOrEmpty(ref values, addressColumn.RegionIndex)!;
						string postCode = CsvParser.GetFieldOrEmpty(ref values, addressColumn.PostCodeIndex)!;
						string country = CsvParser.GetFieldOrEmpty(ref values, addressColumn.CountryIndex)!;
						string poBox = CsvParser.GetFieldOrEmpty(ref values, addressColumn.PoBoxIndex)!;
						// The arguments are positional, so their order must match the
						// AdrDefinition constructor: extended address and locality come before the
						// location, and street comes just before country.
						AdrDefinition address = new AdrDefinition(label, geo, physical, CsvParser.GetFieldOrEmpty(ref values, addressColumn.ExtendedAddressIndex)!, locality, location, poBox, postCode, region, street, country);
						if (!string.IsNullOrWhiteSpace(address.StreetAddress) || !string.IsNullOrWhiteSpace(address.Locality) || !string.IsNullOrWhiteSpace(address.PoBox) || !string.IsNullOrWhiteSpace(address.Region) || !string.IsNullOrWhiteSpace(address.PostCode) || !string.IsNullOrWhiteSpace(address.Country) || !string.IsNullOrWhiteSpace(address.ExtendedAddress)) {
							(contact.Adr ??= new List<AdrDefinition>()).Add(address);
						}
					}
					// Every organisation value that is not null is appended, so only a null check
					// applies here, unlike the blank checks for email and phone.
					foreach (ContactColumnMap.ValueColumn orgColumn in columns.OrgColumns) {
						string? org = CsvParser.GetFieldOrNull(ref values, orgColumn.ValueIndex);
						if (org != null) {
							(contact.Org ??= new List<string>()).Add(org);
						}
					}
					// Only the first non-null URL in group order is kept, because ??= leaves a set
					// UrlString alone: with url 1 holding x and url 2 holding y, UrlString is x.
					foreach (ContactColumnMap.ValueColumn urlColumn in columns.UrlColumns) {
						string? url = CsvParser.GetFieldOrNull(ref values, urlColumn.ValueIndex);
						if (url != null) {
							contact.UrlString ??= url;
						}
					}
					// The name check runs after all fields are filled, so a row with a blank
					// ContactName is dropped along with its other data.
					if (!string.IsNullOrWhiteSpace(contact.ContactName)) contacts.Add(contact);
				}
			}
			return contacts;
		}

		/// <summary>
		/// Gets a location type defintion instance based on the passed exported location types.
		/// </summary>
		/// <param name="type">The exported string.</param>
		/// <returns>An enum instance based on the exported value.</returns>
		private static Location GetLocation(string type) {
			// Matching is exact and case-sensitive: only "home" and "work" map to a Location, and
			// anything else, including "Home" or null, gives Location.None.
			return type switch {
				"home" => Location.Home,
				"work" => Location.Work,
				_ => Location.None
			};
		}


		/// <summary>
		/// This class maps the columns of a csv file header to the contact fields.
		/// </summary>
		internal class ContactColumnMap {

			/// <summary>
			/// Each index is the header position of its column, or -1 when the header lacks it; if
			/// a name appears twice, the later column wins.
			/// </summary>
			internal readonly int FormattedNameIndex;
			internal readonly int NameIndex;
			internal readonly int AdditionalNamesIndex;

			internal readonly int FamilyNameIndex;
			internal readonly int HonorificPrefixIndex;
			internal readonly int HonorificSuffixIndex;

			internal readonly int NicknameIndex;
			internal readonly int NoteIndex;

			/// <summary>
			/// These arrays keep only groups that found their main column, in the order the groups
			/// first appeared in the header.
			/// </summary>
			internal readonly ValueColumn[] EmailColumns;
			internal readonly ValueColumn[] TelColumns;
			internal readonly AddressColumn[] AddressColumns;
			internal readonly ValueColumn[] OrgColumns;
			internal readonly ValueColumn[] UrlColumns;

			/// <summary>
			/// Walks the header once, trying the fixed single-field names first and otherwise
			/// parsing names of the form "kind number - part".
			/// </summary>
			internal ContactColumnMap(string[] header) {

				FormattedNameIndex = -1;
				NameIndex = -1;
				AdditionalNamesIndex = -1;

				FamilyNameIndex = -1;
				HonorificPrefixIndex = -1;
				HonorificSuffixIndex = -1;

				NicknameIndex = -1;
				NoteIndex = -1;

				List<ValueColumn> emailColumns = new List<ValueColumn>();
				List<ValueColumn> telColumns = new List<ValueColumn>();
				List<AddressColumn> addressColumns = new List<AddressColumn>();
				List<ValueColumn> orgColumns = new List<ValueColumn>();
				List<ValueColumn> urlColumns = new List<ValueColumn>();

				for (int columnIndex = 0; columnIndex < header.Length; columnIndex++) {
					string column = header[columnIndex];
					// The continue statements move on to the next header column, so a fixed name
					// is never parsed as a grouped column.
					switch (column) {
						case "fn": {
							FormattedNameIndex = columnIndex;
							continue;
						}
						case "family-name": {
							FamilyNameIndex = columnIndex;
							continue;
						}
						case "given-name": {
							NameIndex = columnIndex;
							continue;
						}
						case "prefixes": {
							HonorificPrefixIndex = columnIndex;
							continue;
						}
						case "additional-names": {
							AdditionalNamesIndex = columnIndex;
							continue;
						}
						case "suffixes": {
							HonorificSuffixIndex = columnIndex;
							continue;
						}
						case "nickname": {
							NicknameIndex = columnIndex;
							continue;
						}
						case "note": {
							NoteIndex = columnIndex;
							continue;
						}
					}
					// For "email 1 - value", the parts are ["email","1","-","value"], giving kind
					// "email" and group 1. "email 1-value" fails because "1-value" is not a
					// number, so that column is ignored.
					string[] parts = column.Split(' ', StringSplitOptions.TrimEntries);
					if (parts.Length >= 2) {
						string kind = parts[0];
						int groupIndex = int.TryParse(parts[1], out int parsed) ? parsed : -1;
						// The part is the text after the last hyphen, so "adr 2 - postal" gives
						// "postal"; a name without a hyphen keeps the whole name, which matches no
						// part but still creates the group.
						string part = column.Split('-', StringSplitOptions.TrimEntries).LastOrDefault() ?? string.Empty;
						// Group numbers must be positive, so "tel 0 - value" is skipped.
						if (groupIndex > 0) {
							switch (kind) {
								case "email": {
									AddValueColumn(emailColumns, part, groupIndex, columnIndex);
									continue;
								}
								case "tel": {
									AddValueColumn(telColumns, part, groupIndex, columnIndex);
									continue;
								}
								case "adr": {
									// The first column that names an address group number creates
									// that group; later columns for the same number fill in its
									// parts.
									AddressColumn? address = addressColumns.FirstOrDefault(entry => entry.Index == groupIndex);
									if (address == null) {
										address = new AddressColumn(groupIndex);
										addressColumns.Add(address);
									}
									// Unknown part names are ignored, and a repeated part
									// overwrites the earlier position.
									switch (part) {
										case "type": {
											address.LocationIndex = columnIndex;
											break;
										}
										case "street": {
											address.StreetIndex = columnIndex;
											break;
										}
										case "locality": {
											address.LocalityIndex = columnIndex;
											break;
										}
										case "region": {
											address.RegionIndex = columnIndex;
											break;
										}
										case "postal": {
											address.PostCodeIndex = columnIndex;
											break;
										}
										case "country": {
											address.CountryIndex = columnIndex;
											break;
										}
										case "pobox": {
											address.PoBoxIndex = columnIndex;
											break;
										}
										case "extended": {
											address.ExtendedAddressIndex = columnIndex;
											break;
										}
									}
									continue;
								}
								case "org": {
									AddValueColumn(orgColumns, part, groupIndex, columnIndex);
									continue;
								}
								case "url": {
									AddValueColumn(urlColumns, part, groupIndex, columnIndex);
									continue;
								}
							}
						}
					}
				}
				// A group that only had a type column is dropped here, so its type is never read.
				EmailColumns = (from entry in emailColumns where entry.HasValue select entry).ToArray();
				TelColumns = (from entry in telColumns where entry.HasValue select entry).ToArray();
				AddressColumns = (from entry in addressColumns where entry.HasAnyAddressPart select entry).ToArray();
				OrgColumns = (from entry in orgColumns where entry.HasValue select entry).ToArray();
				UrlColumns = (from entry in urlColumns where entry.HasValue select entry).ToArray();
			}

			/// <summary>
			/// Finds or creates the group for groupIndex and records the column under "type" or
			/// "value"; other part names only leave the group in place.
			/// </summary>
			private static void AddValueColumn(List<ValueColumn> columns, string part, int groupIndex, int columnIndex) {
				ValueColumn? column = columns.FirstOrDefault(entry => entry.Index == groupIndex);
				if (column == null) {
					column = new ValueColumn(groupIndex);
					columns.Add(column);
				}
				switch (part) {
					case "type": {
						column.LocationIndex = columnIndex;
						break;
					}
					case "value": {
						column.ValueIndex = columnIndex;
						break;
					}
				}
			}

			/// <summary>
			/// This class represents a csv header entry.
			/// </summary>
			internal class ColumnBase {

				/// <summary>
				/// Index is the group number taken from the header, not a column position, and
				/// LocationIndex stays -1 until a "type" column is seen.
				/// </summary>
				private readonly int index;
				internal int Index => index;

				internal int LocationIndex = -1;
				public ColumnBase(int index) {
					this.index = index;
				}
			}

			/// <summary>
			/// This class represents a csv header entry with a type and a value column.
			/// </summary>
			internal class ValueColumn : ColumnBase {

				/// <summary>
				/// A value column at any position from 0 counts as present under this test.
				/// </summary>
				internal bool HasValue => ValueIndex >= 0;

				/// <summary>
				/// Stays -1 until a "value" column for this group is found, which makes HasValue
				/// false.
				/// </summary>
				internal int ValueIndex = -1;
				public ValueColumn(int index) : base(index) {
				}
			}

			/// <summary>
			/// This class represents an adr csv header entry.
			/// </summary>
			internal class AddressColumn : ColumnBase {

				/// <summary>
				/// As with HasValue, any position from 0 counts as present.
				/// </summary>
				internal bool HasAnyAddressPart => StreetIndex >= 0 || LocalityIndex >= 0 || RegionIndex >= 0 || PostCodeIndex >= 0 || CountryIndex >= 0 || PoBoxIndex >= 0 || ExtendedAddressIndex >= 0;

				/// <summary>
				/// Every part starts at -1, so only the parts named in the header get a column
				/// position.
				/// </summary>
				internal int StreetIndex = -1;
				internal int LocalityIndex = -1;
				internal int RegionIndex = -1;
				internal int PostCodeIndex = -1;
				internal int CountryIndex = -1;
				internal int PoBoxIndex = -1;
				internal int ExtendedAddressIndex = -1;
				public AddressColumn(int index) : base(index) {
				}
			}
		}
	}
}
