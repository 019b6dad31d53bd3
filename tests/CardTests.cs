/*
 * Runs the card and payment endpoints end to end. Each test makes its own account with
 * Api.NewAccount, seeds rows through the API or raw SQL, and posts with the account's token. It
 * then checks the HTTP status, the JSON answer and, where encryption matters, the stored columns
 * read back through Api.Decrypt. The private helpers build valid bodies (Card, UpdateCard) and
 * seed rows (StoreCard, Passenger, Merchant), so each test only names what differs. A second
 * account is added where a test must show that one client's key reaches none of another client's
 * cards, passengers or merchant.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CustomerBookingAPI.Tests
{
    /// <summary>Cards and payments: stored cards, their decryption, merchants and gateway answers.</summary>
    public class CardTests
    {
        /// <summary>
        /// Builds a valid api/CreditCard body in which the token, transaction id and PAN all carry
        /// the card number as a suffix, so each stored column can be found from the number alone:
        /// number 4111111111111111 gives Token tok-4111111111111111 and txnID T-4111111111111111.
        /// It returns a JObject rather than an anonymous object so the validation test can clone it
        /// and null single fields by path.
        /// </summary>
        static JObject Card(Account a, string number, long? passenger = null) => JObject.FromObject(new
        {
            BookingApiKey = a.ApiKey, RefClient = a.ClientId, RefCardType = 2, CreditCardNumber = number, NameOnCard = "Pat Rider",
            ExpiryMonth = "07", ExpiryYear = "2029", IsActive = true, RefPassenger = passenger, Token = "tok-" + number,
            CreditCardResponse = new { txnID = "T-" + number, successful = true, PAN = "PAN-" + number, TransactionAmount = 1.5m }
        });

        /// <summary>
        /// Asserts OK before casting, since a refused request answers an error object and the long
        /// cast would then fail with a less telling error. The body of a successful post is the new
        /// creditcard row id.
        /// </summary>
        static long StoreCard(Account a, string number, long? passenger = null)
        {
            var (status, body) = Api.Post("api/CreditCard", Card(a, number, passenger), a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            return (long)body;
        }

        /// <summary>
        /// Seeds a passenger of the account's client straight into the table and returns its id;
        /// calling it twice gives two distinct passengers of one client.
        /// </summary>
        static long Passenger(Account a) =>
            Api.Id("INSERT INTO passenger (refclient, firstname, lastname) VALUES (@p0, 'Pat', 'Rider') RETURNING id", a.ClientId);

        /// <summary>
        /// Returns only the body and does not check the status, so callers compare the listed cards
        /// with the ones the key should reach.
        /// </summary>
        static JToken GetCards(Account a, params long[] ids) => Api.Post("api/GetCards", new { BookingApiKey = a.ApiKey, Ids = ids }, a.Token).Body;

        /// <summary>
        /// Action selects the operation and CardId is null for an add. UniqueId is built from the
        /// PAN, so PAN 378282246310005 gives u-378282246310005, which the add test reads back. The
        /// expiry differs from the one Card uses.
        /// </summary>
        static object UpdateCard(Account a, string action, long? cardId, string pan, long? passenger = null) => new
        {
            BookingApiKey = a.ApiKey, UserId = a.ContactId, PassengerId = passenger, CardId = cardId, PAN = pan,
            ExpiryMonth = "01", ExpiryYear = "2031", UniqueId = "u-" + pan, Action = action
        };

        /// <summary>
        /// Stores the merchant id and password through Api.Encrypt, so api/Merchant passes only if
        /// it decrypts them. The row is tied to the account's port, and brand id 9 is the value the
        /// merchant test expects back.
        /// </summary>
        static long Merchant(Account a, string merchantId) =>
            Api.Id("INSERT INTO merchant (refport, brandid, merchantid, password, merchanturi) VALUES (@p0, 9, @p1, @p2, 'https://gw.example/') RETURNING id",
                a.PortId, Api.Encrypt(merchantId), Api.Encrypt("pw-" + merchantId));

        /// <summary>
        /// Reads the raw columns after storing a card. The number must differ from the plain text
        /// yet decrypt to it. The token (kept in crnnumber), the expiry year and the
        /// pre-authorisation's PAN in creditcardtransaction must decrypt to the sent values as
        /// well.
        /// </summary>
        [Fact]
        public void CreditCardStoresTheCardEncryptedWithItsPreAuthorisation()
        {
            var a = Api.NewAccount();
            var id = StoreCard(a, "4111111111111111");
            var number = Api.Sql("SELECT creditcardnumber FROM creditcard WHERE id = @p0 AND refclient = @p1", id, a.ClientId);
            Assert.NotEqual("4111111111111111", number);
            Assert.Equal("4111111111111111", Api.Decrypt(number));
            Assert.Equal("tok-4111111111111111", Api.Decrypt(Api.Sql("SELECT crnnumber FROM creditcard WHERE id = @p0", id)));
            Assert.Equal("2029", Api.Decrypt(Api.Sql("SELECT expiryyear FROM creditcard WHERE id = @p0", id)));
            Assert.Equal("PAN-4111111111111111", Api.Decrypt(Api.Sql("SELECT pan FROM creditcardtransaction WHERE refcreditcard = @p0 AND txnid = 'T-4111111111111111'", id)));
        }

        [Fact]
        public void GetCardsReadsTheStoredNumbersBackForTheKeysClientOnly()
        {
            var a = Api.NewAccount();
            var other = Api.NewAccount();
            var first = StoreCard(a, "4111111111111111");
            var second = StoreCard(a, "5555444433332222");
            var foreign = StoreCard(other, "4000000000000002");
            // The third id belongs to another client. The answer must hold only the two own cards,
            // in the order they were stored, with PANs already decrypted.
            var cards = GetCards(a, first, second, foreign);
            Assert.Equal(new[] { "4111111111111111", "5555444433332222" }, cards.Select(c => (string)c["PAN"]));
            Assert.Equal(new[] { first, second }, cards.Select(c => (long)c["CardId"]));
            Assert.All(cards, c => Assert.Equal("07/2029", c["ExpiryMonth"] + "/" + c["ExpiryYear"]));
        }

        [Fact]
        public void GetCardsByPassengerListsThatPassengersCards()
        {
            var a = Api.NewAccount();
            // Two passengers of one client each get a card, so a filter on client alone would
            // return both and fail the Single below.
            var (pat, sam) = (Passenger(a), Passenger(a));
            var card = StoreCard(a, "4111111111111111", pat);
            StoreCard(a, "5555444433332222", sam);
            var (status, body) = Api.Post("api/GetCardsByPassenger", new { BookingApiKey = a.ApiKey, PassengerId = pat }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            var only = Assert.Single(body);
            Assert.Equal(card, (long)only["CardId"]);
            Assert.Equal("4111111111111111", (string)only["PAN"]);
            Assert.Equal(pat, (long)only["PassengerId"]);
        }

        [Fact]
        public void UpdateCardAddsEditsAndDeletesACard()
        {
            var a = Api.NewAccount();
            var pat = Passenger(a);
            var (status, body) = Api.Post("api/UpdateCard", UpdateCard(a, "Add", null, "378282246310005", pat), a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            // Add answers the new card id, and its number is stored encrypted just as
            // api/CreditCard stores it.
            var id = (long)body;
            Assert.Equal("378282246310005", Api.Decrypt(Api.Sql("SELECT creditcardnumber FROM creditcard WHERE id = @p0", id)));
            // UserId must be the account's contact sent in the request, and UniqueId is the one
            // UpdateCard derived from the PAN.
            var added = Assert.Single(Api.Post("api/GetCardsByPassenger", new { BookingApiKey = a.ApiKey, PassengerId = pat }, a.Token).Body);
            Assert.Equal(a.ContactId, (long)added["UserId"]);
            Assert.Equal("u-378282246310005", (string)added["UniqueId"]);

            // Edit answers the same id it was given. GetCards must then show the new PAN and the
            // expiry sent with the edit.
            Assert.Equal(id, (long)Api.Post("api/UpdateCard", UpdateCard(a, "Edit", id, "378282246310099"), a.Token).Body);
            var edited = Assert.Single(GetCards(a, id));
            Assert.Equal("378282246310099", (string)edited["PAN"]);
            Assert.Equal("01/2031", edited["ExpiryMonth"] + "/" + edited["ExpiryYear"]);

            // A delete by id alone, without the card fields.
            Assert.Equal(id, (long)Api.Post("api/UpdateCard", new { BookingApiKey = a.ApiKey, CardId = id, Action = "Delete" }, a.Token).Body);
            // After the delete the id no longer reaches any card through GetCards.
            Assert.Empty(GetCards(a, id));
        }

        [Fact]
        public void CreditCardDetailsReadsTheNewestCard()
        {
            var a = Api.NewAccount();
            var id = StoreCard(a, "4000000000000002");
            // The GET is refused without a token before anything is read; with the token it
            // answers this account's card.
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Get("api/CreditCardDetails", null).Status);
            var (status, body) = Api.Get("api/CreditCardDetails", a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(id, (long)body["CardId"]);
            // CardNumber comes back still encrypted, unlike GetCards, so the test decrypts it
            // before comparing.
            Assert.Equal("4000000000000002", Api.Decrypt((string)body["CardNumber"]));
        }

        [Fact]
        public void MerchantDecryptsTheMerchantIdAndPassword()
        {
            var a = Api.NewAccount();
            var merchantId = Api.Unique("M");
            Merchant(a, merchantId);
            // ClientPortId must equal the account's port, which shows the merchant is found
            // through the client's port.
            var (status, body) = Api.Post("api/Merchant", new { BookingApiKey = a.ApiKey, ClientId = a.ClientId }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(merchantId, (string)body["MerchantId"]);
            Assert.Equal("pw-" + merchantId, (string)body["Password"]);
            Assert.Equal(a.PortId, (long)body["ClientPortId"]);
            Assert.Equal(9L, (long)body["BrandId"]);
        }

        [Fact]
        public void SaveCreditCardResponseEchoesTheModelWithItsNewId()
        {
            var a = Api.NewAccount();
            // OrderId is sent as a string but must be stored in the numeric transactionobjectid.
            // The row's client must be the one behind the key, and the answer echoes the model
            // with its new Id.
            var (status, body) = Api.Post("api/SaveCreditCardResponse", new
            {
                BookingApiKey = a.ApiKey, OrderId = "4242", BankTransactionId = "B1", Status = "Approved", Amount = 12.34m, Token = "tk"
            }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("Approved", (string)body["Status"]);
            var id = (long)body["Id"];
            Assert.Equal(a.ClientId, Api.Id("SELECT refclient FROM creditcardtransaction WHERE id = @p0 AND transactionobjectid = 4242", id));
            Assert.Equal(12.34m, Api.Sql("SELECT transactionamount FROM creditcardtransaction WHERE id = @p0", id));
        }

        [Theory]
        [InlineData("api/SaveApplePayResponse", 1)]
        [InlineData("api/SavePayPalResponse", 2)]
        public void WalletResponsesAreRecordedWithTheirPaymentType(string path, long paymentType)
        {
            var a = Api.NewAccount();
            var txn = Api.Unique("txn");
            // These bodies carry no BookingApiKey. The row is found by the id in the answer, the
            // payment type given in InlineData and booking 77 stored as transactionobjectid.
            var (status, body) = Api.Post(path, new
            {
                BookingId = 77, BankTransactionId = txn, TransactionId = txn, Amount = 20.5m, TransactionAmount = 20.5m,
                Successful = true, IsPaymentSuccessful = true, PayerName = "Pat"
            }, a.Token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(txn, Api.Sql("SELECT txnid FROM creditcardtransaction WHERE id = @p0 AND refpaymenttype = @p1 AND transactionobjectid = 77 AND successful AND transactionamount = 20.5", (long)body, paymentType));
            // The paymenttype table must describe each type id with the name the test pairs with
            // its path.
            Assert.Equal(paymentType == 1 ? "ApplePay" : "PayPal", Api.Sql("SELECT description FROM paymenttype WHERE id = @p0", paymentType));
        }

        [Theory]
        [InlineData("api/CreditCard", "Invalid or empty creditCardModel")]
        [InlineData("api/GetCards", "Invalid or empty get cards.")]
        [InlineData("api/GetCardsByPassenger", "Invalid or empty get cards by passenger.")]
        [InlineData("api/UpdateCard", "Invalid or empty update card.")]
        [InlineData("api/Merchant", "Invalid or empty merchantBodyModel")]
        [InlineData("api/SaveCreditCardResponse", "Invalid or empty creditCardResponseModel")]
        [InlineData("api/SaveApplePayResponse", "Invalid or empty applePayResponseModel")]
        [InlineData("api/SavePayPalResponse", "Invalid or empty applePayResponseModel")]
        public void EachPostNeedsATokenAndABody(string path, string message)
        {
            var a = Api.NewAccount();
            // A missing token is refused before the body is read, so an empty body is enough here.
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Post(path, new { }, null).Status);
            // A null body with a valid token must get 400 and the controller's own message for
            // that path, compared word for word.
            var (status, body) = Api.Post(path, null, a.Token);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Invalid Parameter Value: " + message, (string)body["message"]);
        }

        [Fact]
        public void CardEndpointsNeedAnApiKey()
        {
            var a = Api.NewAccount();
            foreach (var path in new[] { "api/CreditCard", "api/GetCards", "api/GetCardsByPassenger", "api/UpdateCard", "api/Merchant" })
            {
                // One body fits all five endpoints: an empty BookingApiKey, plus the ids,
                // passenger and client the others check, so the key check is the one that fails.
                var (status, body) = Api.Post(path, new { BookingApiKey = "", Ids = new[] { 1 }, PassengerId = 1, ClientId = a.ClientId }, a.Token);
                Assert.Equal(HttpStatusCode.BadRequest, status);
                Assert.Equal("Invalid Parameter Value: Invalid or empty api key", (string)body["message"]);
            }
        }

        [Fact]
        public void CreditCardChecksItsFieldsInTurnAndAllowsAnEmptyPan()
        {
            var a = Api.NewAccount();
            var card = Card(a, "4111111111111111");
            foreach (var (field, message) in new[] {
                ("RefClient", "Empty Client"), ("Token", "Empty Token"), ("CreditCardNumber", "Invalid or emptycredit card number"),
                ("ExpiryMonth", "Invalid or empty expiry month"), ("ExpiryYear", "Invalid or empty expiry year"),
                ("CreditCardResponse.PAN", "Invalid or empty PAN"), ("CreditCardResponse", "Invalid or empty creditCardResponse") })
            {
                // Each case nulls one field in a fresh deep clone of a valid body, so only that
                // field is wrong and its own message is expected.
                var broken = (JObject)card.DeepClone();
                // SelectToken takes a JSON path, so CreditCardResponse.PAN reaches the PAN nested
                // in the response object.
                broken.SelectToken(field).Replace(JValue.CreateNull());
                var (status, body) = Api.Post("api/CreditCard", broken, a.Token);
                Assert.Equal(HttpStatusCode.BadRequest, status);
                Assert.Equal("Invalid Parameter Value: " + message, (string)body["message"]);
            }
            // An omitted CreditCardResponse is the model's own empty one, so its PAN is what is missing.
            card.Remove("CreditCardResponse");
            Assert.Equal("Invalid Parameter Value: Invalid or empty PAN", (string)Api.Post("api/CreditCard", card, a.Token).Body["message"]);
            card = Card(a, "4111111111111111");
            // An empty Token is refused with the same message as a null one.
            card["Token"] = "";
            Assert.Equal("Invalid Parameter Value: Empty Token", (string)Api.Post("api/CreditCard", card, a.Token).Body["message"]);
            card["Token"] = "tok";
            // An empty PAN in the response is accepted, whereas a null one is refused above.
            card["CreditCardResponse"]["PAN"] = "";
            Assert.Equal(HttpStatusCode.OK, Api.Post("api/CreditCard", card, a.Token).Status);
        }

        [Fact]
        public void AnUnknownApiKeyIsRefused()
        {
            var a = Api.NewAccount();
            // The body carries every field any of these endpoints checks, so each one gets past
            // validation and fails only on the unknown key with 500.
            var body = new { BookingApiKey = "no-such-key", Ids = new[] { 1 }, PassengerId = 1, ClientId = a.ClientId, OrderId = "1", CardId = 1, Action = "Edit", PAN = "1", ExpiryMonth = "1", ExpiryYear = "1" };
            var byPassenger = Api.Post("api/GetCardsByPassenger", body, a.Token);
            Assert.Equal(HttpStatusCode.InternalServerError, byPassenger.Status);
            // Each endpoint reports the refusal under its own JSON field: inner_exception here,
            // detail for the merchant, and error plus message for the rest.
            Assert.Equal("Invalid API Key.", (string)byPassenger.Body["inner_exception"]);
            var merchant = Api.Post("api/Merchant", body, a.Token);
            Assert.Equal(HttpStatusCode.InternalServerError, merchant.Status);
            Assert.Equal("Invalid API Key.", (string)merchant.Body["detail"]);
            foreach (var (path, error) in new[] { ("api/GetCards", "Could not get cards"), ("api/UpdateCard", "Could not update card"),
                ("api/SaveCreditCardResponse", "Could not save credit card response") })
            {
                var (status, answer) = Api.Post(path, body, a.Token);
                Assert.Equal(HttpStatusCode.InternalServerError, status);
                Assert.Equal(error, (string)answer["error"]);
                Assert.Equal("Invalid API key.", (string)answer["message"]);
            }
        }

        [Fact]
        public void UnknownOrForeignIdsReachNothing()
        {
            var a = Api.NewAccount();
            var other = Api.NewAccount();
            var foreign = StoreCard(other, "4000000000000002");
            // The account's key tries to edit another client's card. It must fail with 500, and
            // the stored number must decrypt to its old value.
            var (status, body) = Api.Post("api/UpdateCard", UpdateCard(a, "Edit", foreign, "1111"), a.Token);
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal("Could not update card", (string)body["error"]);
            Assert.Equal("4000000000000002", Api.Decrypt(Api.Sql("SELECT creditcardnumber FROM creditcard WHERE id = @p0", foreign)));
            // An action that is not Add, Edit or Delete fails with 500 as well.
            Assert.Equal(HttpStatusCode.InternalServerError, Api.Post("api/UpdateCard", UpdateCard(a, "Swap", null, "1111"), a.Token).Status);
            // Another client's passenger gives an empty list rather than an error.
            Assert.Empty(Api.Post("api/GetCardsByPassenger", new { BookingApiKey = a.ApiKey, PassengerId = Passenger(other) }, a.Token).Body);
            // No merchant for the client's port, and another client's id with one's own key: no row, so the controller fails.
            Merchant(other, Api.Unique("M"));
            // Both cases fail the same way. The account's own client has no merchant for its port,
            // and the other client's id is paired with this account's key.
            foreach (var clientId in new[] { a.ClientId, other.ClientId })
            {
                var merchant = Api.Post("api/Merchant", new { BookingApiKey = a.ApiKey, ClientId = clientId }, a.Token);
                Assert.Equal(HttpStatusCode.InternalServerError, merchant.Status);
                Assert.Equal("Could not get merchant details.", (string)merchant.Body["error"]);
            }
            // A non-numeric OrderId makes the save fail with 500.
            var order = Api.Post("api/SaveCreditCardResponse", new { BookingApiKey = a.ApiKey, OrderId = "abc" }, a.Token);
            Assert.Equal(HttpStatusCode.InternalServerError, order.Status);
            Assert.Equal("Could not save credit card response", (string)order.Body["error"]);
        }
    }
}
