/*
 * Fetches randomly generated fake user names from a web name service, keeps them as a list of
 * FakeUser objects, and falls back to a configured local list when the request is disabled, fails,
 * times out or returns nothing. GetFakeUsersAsync drives the flow: it resets FakeUsers to the
 * fallback list, calls GetNames to build the query from the public properties and send it, then
 * parses the JSON body. GetNames and GetFakeUsersAsync share the httpResponse field, so the status
 * check depends on GetNames having just stored its response. GetRandomUser draws from whichever
 * list is current, and the static helpers convert between country codes, Region values and the
 * spelled-out region names the query uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Game.Components.Online
{
    [Component( "Online/UINames" , false )]
    public class UINamesComponent : Component
    {
        private const string ApiUri = "https://uinames.com/api/";
        public int Amount { get; set; } = 1;
        [Browsable(true)]
        public List<string> Results
        {
            get
            {
                var results = new List<string>();
                if ( FakeUsers != null )
                {
                    foreach ( FakeUser user in FakeUsers )
                    {
                        results.Add( user.ToString() );
                    }
                }

                return results;
            }
        }

        public Gender Gender { get; set; } = Gender.Default;

        public Region Region { get; set; } = Region.Default;

        /// <summary>
        /// Zero means no minimum is sent; any non-zero value is passed as the minlen query value.
        /// </summary>
        public int MinimumLength { get; set; } = 0;

        /// <summary>
        /// Zero means no maximum is sent, the same as for MinimumLength.
        /// </summary>
        public int MaximumLength { get; set; } = 0;

        public bool AddExtraData { get; set; } = false;

        public bool FallbackUsersOnly { get; set; } = false;

        /// <summary>
        /// Written by GetNames and read by GetFakeUsersAsync right after it returns, to check the
        /// status of the request that produced the body.
        /// </summary>
        private HttpResponseMessage httpResponse;

        private MoreWebClient client = new MoreWebClient( );

        private Random random = new Random( );

        public List<FakeUser> FakeUsers
        {
            get; private set;
        }
        public List<FakeUser> FallbackFakeUsers
        {
            get; set;
        } = new List<FakeUser>( );

        /// <summary>
        /// Adds a query value only when a property differs from its default, so default settings
        /// send just the amount. For example, Gender.Female, Region.NewZealand and MinimumLength 5
        /// add gender=female, region=New Zealand and minlen=5.
        /// </summary>
        public async Task<string> GetNames( CancellationToken cancellationToken )
        {
            var variables = new Dictionary<string, string>( );
            variables[ "amount" ] = Amount.ToString( );

            Region region = Region;
            if ( Gender != Gender.Default )
            {
                variables[ "gender" ] = Gender.ToString( ).ToLowerInvariant( );
            }
            // Region.Current is resolved from the application's country code; a code with no
            // mapping becomes Region.Default, so no region value is sent.
            if ( region.Equals( Region.Current ) )
            {
                region = CountryToRegion( GameApplication.Instance.Country );
            }
            if ( region != Region.Default )
            {
                variables[ "region" ] = RegionToString( region );
            }
            if ( MinimumLength != 0 )
            {
                variables[ "minlen" ] = MinimumLength.ToString( );
            }
            if ( MaximumLength != 0 )
            {
                variables[ "maxlen" ] = MaximumLength.ToString( );
            }
            if ( AddExtraData )
            {
                variables[ "ext" ] = "true";
            }

            var request = new HTTPRequest( UINamesComponent.ApiUri , variables , null );
            var response = await request.SendAsync( cancellationToken );
            httpResponse = response;
            // The body is returned whatever the status code; the caller checks httpResponse before
            // using it.
            return await response.Content.ReadAsStringAsync( );
        }

        public async Task<List<FakeUser>> GetFakeUsersAsync( CancellationToken ct )
        {
            // FakeUsers starts as the fallback list; a successful result below replaces it with a
            // new list, so the fallback list itself is never modified here.
            FakeUsers = FallbackFakeUsers;

            if ( FallbackUsersOnly ) {
                return FakeUsers;
            }

            string names = null;

            try
            {
                // The linked source keeps the caller's cancellation and adds a 3000 ms limit, so a
                // slow service cannot hold up the caller for longer than that.
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource( new CancellationToken[] { ct } ) )
                {
                    cts.CancelAfter( 3000 );

                     names = await GetNames( cts.Token );
                }
            }
            catch { }

            // The empty check comes first and short-circuits, so httpResponse is only read when
            // GetNames returned a body.
            if ( string.IsNullOrEmpty( names ) == false && httpResponse.IsSuccessStatusCode )
            {
                // With an amount of one or less the body is parsed as a single user object;
                // otherwise it is parsed as an array of users.
                if ( Amount <= 1 )
                {
                    FakeUsers = new List<FakeUser> { JsonConvert.DeserializeObject<FakeUser>( names ) };
                }
                else
                {
                    FakeUsers = JsonConvert.DeserializeObject<List<FakeUser>>( names );
                }
            }

            return FakeUsers;
        }

        /// <summary>
        /// Returns a user from FakeUsers, switching to the fallback list when FakeUsers is null or
        /// empty, and returns a placeholder user when both lists are empty.
        /// </summary>
        public FakeUser GetRandomUser()
        {
            if ( FakeUsers == null || FakeUsers.Count == 0 )
            {
                if ( FallbackFakeUsers != null && FallbackFakeUsers.Count > 0 )
                {
                    FakeUsers = FallbackFakeUsers;
                }
                else
                {
                    return new FakeUser
                    {
                        name = "UNKNOW",
                        surname = "UNKNOWN",
                        gender = "UNKNOWN",
                        region = "UNKNOWN"
                    };
                }
            }
            // NextDouble is in [0, 1), so the floored product stays between 0 and Count - 1; with
            // 4 users and 0.8 it gives floor(3.2) = 3.
            var randomIndex = (int)Math.Floor( random.NextDouble( ) * FakeUsers.Count );
            return FakeUsers[randomIndex];
        }

        /// <summary>
        /// Maps a two-letter country code to a Region and returns Region.Default for null or
        /// unmapped codes. Matching is exact, so lowercase codes also fall through to Default.
        /// </summary>
        internal static Region CountryToRegion( string country )
        {
            switch (country)
            {
                case "AL":
                    return Region.Albania;
                case "AR":
                    return Region.Argentina;
                case "AM":
                    return Region.Armenia;
                case "AU":
                    return Region.Australia;
                case "AT":
                    return Region.Austria;
                case "AZ":
                    return Region.Azerbaijan;
                case "BD":
                    return Region.Bangladesh;
                case "BE":
                    return Region.Belgium;
                case "BA":
                    return Region.BosniaAndHerzegovina;
                case "BR":
                    return Region.Brazil;
                case "BG":
                    return Region.Bulgaria;
                case "CA":
                    return Region.Canada;
                case "CN":
                    return Region.China;
                case "CO":
                    return Region.Colombia;
                case "CR":
                    return Region.CostaRica;
                case "DK":
                    return Region.Denmark;
                case "EG":
                    return Region.Egypt;
                // GB maps to England, the region this enum uses for that code.
                case "GB":
                    return Region.England;
                case "EE":
                    return Region.Estonia;
                case "FI":
                    return Region.Finland;
                case "FR":
                    return Region.France;
                case "GE":
                    return Region.Georgia;
                case "DE":
                    return Region.Germany;
                case "GR":
                    return Region.Greece;
                case "HU":
                    return Region.Hungary;
                case "IN":
                    return Region.India;
                case "IR":
                    return Region.Iran;
                case "IL":
                    return Region.Israel;
                case "IT":
                    return Region.Italy;
                case "JP":
                    return Region.Japan;
                // Both Korean codes map to the single Korea region.
                case "KP":
                case "KR":
                    return Region.Korea;
                case "MX":
                    return Region.Mexico;
                case "MA":
                    return Region.Morocco;
                case "NP":
                    return Region.Nepal;
                case "NL":
                    return Region.Netherlands;
                case "NZ":
                    return Region.NewZealand;
                case "NG":
                    return Region.Nigeria;
                case "NO":
                    return Region.Norway;
                case "PK":
                    return Region.Pakistan;
                case "PL":
                    return Region.Poland;
                case "PT":
                    return Region.Portugal;
                case "RO":
                    return Region.Romania;
                case "RU":
                    return Region.Russia;
                case "SA":
                    return Region.SaudiArabia;
                case "SK":
                    return Region.Slovakia;
                case "SI":
                    return Region.Slovenia;
                case "ES":
                    return Region.Spain;
                case "SE":
                    return Region.Sweden;
                case "CH":
                    return Region.Switzerland;
                case "TR":
                    return Region.Turkey;
                case "UA":
                    return Region.Ukraine;
                case "US":
                    return Region.UnitedStates;
                case "VN":
                    return Region.Vietnam;
            }
            return Region.Default;
        }

        /// <summary>
        /// Regions whose names contain spaces are spelled out here; every other region is sent as
        /// its enum name.
        /// </summary>
        internal static string RegionToString( Region region )
        {
            switch ( region )
            {
                case Region.BosniaAndHerzegovina:
                    return "Bosnia and Herzegovina";
                case Region.CostaRica:
                    return "Costa Rica";
                case Region.NewZealand:
                    return "New Zealand";
                case Region.SaudiArabia:
                    return "Saudi Arabia";
                case Region.UnitedStates:
                    return "United States";
            }

            return region.ToString( );
        }

        /// <summary>
        /// Reverses RegionToString: the five spelled-out names are matched first, and everything
        /// else goes through Enum.TryParse.
        /// </summary>
        internal static Region StringToRegion( string region )
        {
            switch ( region )
            {
                case "Bosnia and Herzegovina":
                    return Region.BosniaAndHerzegovina;
                case "Costa Rica":
                    return Region.CostaRica;
                case "New Zealand":
                    return Region.NewZealand;
                case "Saudi Arabia":
                    return Region.SaudiArabia;
                case "United States":
                    return Region.UnitedStates;
            }

            Region result;
            // When parsing fails, including for null or for a name in different case, result keeps
            // the enum's zero value, and that value is returned.
            Enum.TryParse<Region>( region, out result );
            return result;
        }
    }
}
