-- Cards and payments: stored cards (number, expiry and token encrypted by Tools.Encrypt before they
-- arrive), the gateway answers recorded against cards and bookings, and the payment-gateway merchants.
CREATE TABLE paymenttype (id bigint PRIMARY KEY, description text);
-- PaymentType (src/Models/PaymentType.cs): ApplePay = 1, PayPal = 2.
INSERT INTO paymenttype VALUES (1, 'ApplePay'), (2, 'PayPal');

CREATE TABLE creditcard (id bigserial PRIMARY KEY, refclient bigint REFERENCES client, refcontact bigint REFERENCES contact,
  refpassenger bigint REFERENCES passenger, refcreditcardtype bigint, creditcardnumber text, creditcardname text,
  expirymonth text, expiryyear text, crnnumber text, uniqueid text, email text, isocurrencycode text,
  isactive boolean NOT NULL DEFAULT true, isregistered boolean NOT NULL DEFAULT false, refuser bigint,
  created timestamp NOT NULL DEFAULT localtimestamp, modified timestamp NOT NULL DEFAULT localtimestamp);

-- One row per gateway answer: a card's pre-authorisation, a card payment, an Apple Pay or a PayPal result.
CREATE TABLE creditcardtransaction (id bigserial PRIMARY KEY, refcreditcard bigint REFERENCES creditcard,
  refclient bigint REFERENCES client, refpaymenttype bigint REFERENCES paymenttype, transactionobjectid bigint,
  refcreditcardtransactionobject bigint, refcreditcardtransactionstatus bigint, refcreditcardtransactiontype bigint,
  txnid text, orderid text, responsecode text, responsetext text, statuscode text, statusdescription text,
  successful boolean NOT NULL DEFAULT false, settlementdate timestamp, messageid text, messagetimestamp text,
  crnnumber text, token text, pan text, transactiondate timestamp, transactionamount numeric, batchid bigint,
  merchantcode text, customercode text, ip text, errorcode text, payername text, payeremail text, refuser bigint,
  created timestamp NOT NULL DEFAULT localtimestamp);

-- The gateway merchant of a port (merchant id and password stored encrypted, as Tools.Decrypt reads them).
CREATE TABLE merchant (id bigserial PRIMARY KEY, refport bigint REFERENCES port, brandid bigint, merchantid text,
  password text, merchanturi text);

-- POST api/CreditCard: the card, then its pre-authorisation (one transaction in the provider).
CREATE FUNCTION ApiCreditCard_I(P_Id bigint DEFAULT NULL, P_RefClient bigint DEFAULT NULL, P_RefCreditCardType bigint DEFAULT NULL,
  P_CreditCardNumber text DEFAULT NULL, P_CreditCardName text DEFAULT NULL, P_CreditCardExpiryMonth text DEFAULT NULL,
  P_CreditCardExpiryYear text DEFAULT NULL, P_IsActive boolean DEFAULT NULL, P_IsRegisterd boolean DEFAULT NULL,
  P_RefPassanger bigint DEFAULT NULL, P_CRNNumber text DEFAULT NULL, P_Email text DEFAULT NULL, P_RefUser bigint DEFAULT NULL,
  P_ISOCurrencyCode text DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE sql AS $$
  INSERT INTO creditcard (refclient, refcreditcardtype, creditcardnumber, creditcardname, expirymonth, expiryyear, isactive,
    isregistered, refpassenger, crnnumber, email, refuser, isocurrencycode)
  VALUES (P_RefClient, P_RefCreditCardType, P_CreditCardNumber, P_CreditCardName, P_CreditCardExpiryMonth, P_CreditCardExpiryYear,
    coalesce(P_IsActive, false), coalesce(P_IsRegisterd, false), P_RefPassanger, P_CRNNumber, P_Email, P_RefUser, P_ISOCurrencyCode)
  RETURNING id $$;

CREATE FUNCTION ApiCreditCardResponse_I(P_Id bigint DEFAULT NULL, P_txnID text DEFAULT NULL, P_TransactionObjectID bigint DEFAULT NULL,
  P_OrderId text DEFAULT NULL, P_responseCode text DEFAULT NULL, P_responseText text DEFAULT NULL, P_statusCode text DEFAULT NULL,
  P_statusDescription text DEFAULT NULL, P_successful boolean DEFAULT NULL, P_settlementDate timestamp DEFAULT NULL,
  P_messageID text DEFAULT NULL, P_messageTimestamp text DEFAULT NULL, P_CRNNumber text DEFAULT NULL, P_PAN text DEFAULT NULL,
  P_TransactionDate timestamp DEFAULT NULL, P_TransactionAmount numeric DEFAULT NULL, P_BatchId bigint DEFAULT NULL,
  P_RefCreditCardTransactionObject bigint DEFAULT NULL, P_RefCreditCardTransactionStatus bigint DEFAULT NULL,
  P_RefCreditCardTransactionType bigint DEFAULT NULL, P_RefCreditCard bigint DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE sql AS $$
  INSERT INTO creditcardtransaction (refcreditcard, refclient, transactionobjectid, txnid, orderid, responsecode, responsetext,
    statuscode, statusdescription, successful, settlementdate, messageid, messagetimestamp, crnnumber, pan, transactiondate,
    transactionamount, batchid, refcreditcardtransactionobject, refcreditcardtransactionstatus, refcreditcardtransactiontype, refuser)
  VALUES (P_RefCreditCard, (SELECT refclient FROM creditcard WHERE id = P_RefCreditCard), P_TransactionObjectID, P_txnID, P_OrderId, P_responseCode, P_responseText, P_statusCode,
    P_statusDescription, coalesce(P_successful, false), P_settlementDate, P_messageID, P_messageTimestamp, P_CRNNumber, P_PAN,
    P_TransactionDate, P_TransactionAmount, P_BatchId, P_RefCreditCardTransactionObject, P_RefCreditCardTransactionStatus,
    P_RefCreditCardTransactionType, P_RefUser)
  RETURNING id $$;

-- A card as both readers see it: GetCards/GetCardsByPassenger (GetCardsModel) and CreditCardDetails
-- (ReadCreditCardModel) take the columns they name.
CREATE VIEW cardview AS
  SELECT id AS "CardId", refcontact AS "UserId", refpassenger AS "PassengerId", refclient AS "RefClient",
         refcreditcardtype AS "CardTypeId", creditcardnumber AS "CardNumber", creditcardnumber AS "PAN", uniqueid AS "UniqueId",
         expirymonth AS "ExpiryMonth", expiryyear AS "ExpiryYear", isactive
  FROM creditcard;

-- The active cards of the key's client whose ids are in the list ("12~7~"). CreditCardDetails calls it
-- with no parameters at all: then every active card, the newest first (it reads the first).
CREATE FUNCTION CustomerAPI_GetCardDetails_S(P_CardsIdDelimitedList text DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS SETOF cardview LANGUAGE plpgsql STABLE AS $$
BEGIN
  IF P_CardsIdDelimitedList IS NULL AND P_BookingApiKey IS NULL THEN
    RETURN QUERY SELECT * FROM cardview WHERE isactive ORDER BY "CardId" DESC;
    RETURN;
  END IF;
  RETURN QUERY SELECT * FROM cardview
  WHERE "RefClient" = apikey_client(P_BookingApiKey) AND isactive
    AND "CardId" IN (SELECT x::bigint FROM unnest(string_to_array(P_CardsIdDelimitedList, '~')) x WHERE x <> '')
  ORDER BY "CardId";
END $$;

CREATE FUNCTION CustomerAPI_GetCCByPassenger_S(P_PassengerId bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS SETOF cardview LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT * FROM cardview WHERE "RefClient" = v_client AND "PassengerId" = P_PassengerId AND isactive ORDER BY "CardId";
END $$;

-- POST api/UpdateCard: Action 'Add' inserts a card for the key's client, 'Edit' (or 'Update') replaces its
-- number, expiry and unique id, 'Delete' deactivates it. Edit and delete reach only the client's own cards.
CREATE FUNCTION CustomerAPI_CreditCard_IU(P_Id bigint DEFAULT NULL, P_ContactId bigint DEFAULT NULL, P_PassengerId bigint DEFAULT NULL,
  P_PAN text DEFAULT NULL, P_ExpiryMonth text DEFAULT NULL, P_ExpiryYear text DEFAULT NULL, P_UniqueId text DEFAULT NULL,
  P_Action text DEFAULT NULL, P_BookingApiKey text DEFAULT NULL, P_RefUser bigint DEFAULT NULL, P_ISOCurrencyCode text DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE plpgsql AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey); v_id bigint;
BEGIN
  CASE lower(P_Action)
    WHEN 'add' THEN
      INSERT INTO creditcard (refclient, refcontact, refpassenger, creditcardnumber, expirymonth, expiryyear, uniqueid,
        isocurrencycode, isactive, isregistered, refuser)
      VALUES (v_client, P_ContactId, P_PassengerId, P_PAN, P_ExpiryMonth, P_ExpiryYear, P_UniqueId, P_ISOCurrencyCode, true, true, P_RefUser)
      RETURNING id INTO v_id;
    WHEN 'edit', 'update' THEN
      UPDATE creditcard SET creditcardnumber = P_PAN, expirymonth = P_ExpiryMonth, expiryyear = P_ExpiryYear, uniqueid = P_UniqueId,
        isocurrencycode = coalesce(P_ISOCurrencyCode, isocurrencycode), refuser = P_RefUser, modified = localtimestamp
      WHERE id = P_Id AND refclient = v_client AND isactive RETURNING id INTO v_id;
    WHEN 'delete' THEN
      UPDATE creditcard SET isactive = false, refuser = P_RefUser, modified = localtimestamp
      WHERE id = P_Id AND refclient = v_client AND isactive RETURNING id INTO v_id;
    ELSE RAISE EXCEPTION 'Invalid card action: %', P_Action;
  END CASE;
  IF v_id IS NULL THEN RAISE EXCEPTION 'Invalid card Id: %', P_Id; END IF;
  RETURN QUERY SELECT v_id;
END $$;

-- POST api/Merchant: the merchant of the client's port; only the key's own client.
CREATE FUNCTION CustomerAPI_GetMerchant_S(P_ClientId bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("MerchantId" text, "ClientPortId" bigint, "BrandId" bigint, "MerchantURI" text, "Password" text)
LANGUAGE plpgsql STABLE AS $$
DECLARE v_client bigint := apikey_client(P_BookingApiKey);
BEGIN
  RETURN QUERY SELECT m.merchantid, c.refport, m.brandid, m.merchanturi, m.password
  FROM client c JOIN merchant m ON m.refport = c.refport
  WHERE c.id = P_ClientId AND c.id = v_client ORDER BY m.id LIMIT 1;
END $$;

-- POST api/SaveCreditCardResponse: a card payment answer for a booking (the order id) of the key's client.
CREATE FUNCTION BookingAPINew_CCPaymentResponse_I(P_Id bigint DEFAULT NULL, P_txnID text DEFAULT NULL,
  P_TransactionObjectID bigint DEFAULT NULL, P_responseCode text DEFAULT NULL, P_responseText text DEFAULT NULL,
  P_MerchantCode text DEFAULT NULL, P_CustomerCode text DEFAULT NULL, P_statusDescription text DEFAULT NULL, P_Ip text DEFAULT NULL,
  P_TransactionDate timestamp DEFAULT NULL, P_ErrorCode text DEFAULT NULL, P_TransactionAmount numeric DEFAULT NULL,
  P_CRNNumber text DEFAULT NULL, P_Token text DEFAULT NULL, P_RefCreditCardTransactionObject bigint DEFAULT NULL,
  P_RefCreditCardTransactionType bigint DEFAULT NULL, P_RefUser bigint DEFAULT NULL, P_BookingApiKey text DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE sql AS $$
  INSERT INTO creditcardtransaction (refclient, transactionobjectid, txnid, responsecode, responsetext, merchantcode, customercode,
    statusdescription, ip, transactiondate, errorcode, transactionamount, crnnumber, token, refcreditcardtransactionobject,
    refcreditcardtransactiontype, refuser)
  VALUES (apikey_client(P_BookingApiKey), P_TransactionObjectID, P_txnID, P_responseCode, P_responseText, P_MerchantCode,
    P_CustomerCode, P_statusDescription, P_Ip, P_TransactionDate, P_ErrorCode, P_TransactionAmount, P_CRNNumber, P_Token,
    P_RefCreditCardTransactionObject, P_RefCreditCardTransactionType, P_RefUser)
  RETURNING id $$;

-- POST api/SaveApplePayResponse and api/SavePayPalResponse: a wallet answer for a booking, told apart by P_RefPaymentType.
CREATE FUNCTION CustomerAPI_ApplePayResponse_I(P_Id bigint DEFAULT NULL, P_txnID text DEFAULT NULL, P_TransactionObjectID bigint DEFAULT NULL,
  P_OrderId text DEFAULT NULL, P_ResponseCode text DEFAULT NULL, P_ResponseText text DEFAULT NULL, P_StatusCode text DEFAULT NULL,
  P_StatusDescription text DEFAULT NULL, P_Successful boolean DEFAULT NULL, P_MerchantCode text DEFAULT NULL, P_Ip text DEFAULT NULL,
  P_TransactionDate timestamp DEFAULT NULL, P_ErrorCode text DEFAULT NULL, P_TransactionAmount numeric DEFAULT NULL,
  P_RefCreditCardTransactionObject bigint DEFAULT NULL, P_RefCreditCardTransactionType bigint DEFAULT NULL,
  P_RefPaymentType bigint DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE sql AS $$
  INSERT INTO creditcardtransaction (refpaymenttype, transactionobjectid, txnid, orderid, responsecode, responsetext, statuscode,
    statusdescription, successful, merchantcode, ip, transactiondate, errorcode, transactionamount, refcreditcardtransactionobject,
    refcreditcardtransactiontype, refuser)
  VALUES (P_RefPaymentType, P_TransactionObjectID, P_txnID, P_OrderId, P_ResponseCode, P_ResponseText, P_StatusCode,
    P_StatusDescription, coalesce(P_Successful, false), P_MerchantCode, P_Ip, P_TransactionDate, P_ErrorCode, P_TransactionAmount,
    P_RefCreditCardTransactionObject, P_RefCreditCardTransactionType, P_RefUser)
  RETURNING id $$;

CREATE FUNCTION CustomerAPI_PayPalResponse_I(P_Id bigint DEFAULT NULL, P_txnID text DEFAULT NULL, P_TransactionObjectID bigint DEFAULT NULL,
  P_OrderId text DEFAULT NULL, P_PayerName text DEFAULT NULL, P_PayerEmail text DEFAULT NULL, P_TransactionAmount numeric DEFAULT NULL,
  P_TransactionDate timestamp DEFAULT NULL, P_Successful boolean DEFAULT NULL, P_StatusCode text DEFAULT NULL,
  P_StatusDescription text DEFAULT NULL, P_ResponseCode text DEFAULT NULL, P_ResponseText text DEFAULT NULL,
  P_RefCreditCardTransactionObject bigint DEFAULT NULL, P_RefCreditCardTransactionType bigint DEFAULT NULL,
  P_RefPaymentType bigint DEFAULT NULL, P_RefUser bigint DEFAULT NULL)
RETURNS TABLE ("P_Result" bigint) LANGUAGE sql AS $$
  INSERT INTO creditcardtransaction (refpaymenttype, transactionobjectid, txnid, orderid, payername, payeremail, transactionamount,
    transactiondate, successful, statuscode, statusdescription, responsecode, responsetext, refcreditcardtransactionobject,
    refcreditcardtransactiontype, refuser)
  VALUES (P_RefPaymentType, P_TransactionObjectID, P_txnID, P_OrderId, P_PayerName, P_PayerEmail, P_TransactionAmount,
    P_TransactionDate, coalesce(P_Successful, false), P_StatusCode, P_StatusDescription, P_ResponseCode, P_ResponseText,
    P_RefCreditCardTransactionObject, P_RefCreditCardTransactionType, P_RefUser)
  RETURNING id $$;
