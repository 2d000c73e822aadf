/*
 * Stand-in for the plugin's native side: the app store's billing and the game account server's
 * client and server together. The real store and server are not rebuilt: one user, no network,
 * and every callback goes at once, inside the call that caused it, through the UnitySendMessage
 * that the host hands over. The store answers unpaid unless a test's own call sets the outcome.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef void (*SendMessageFn)(const char *gameObject, const char *method, const char *message);

/* These mirror the C# structs (bool is a 4-byte int, string is char*). */
typedef struct { unsigned headerSize, metaSize, contentSize, contentCount, dataBlockCount; char **dataBlock; } Header;
typedef struct { int iOSDoesAddPaymentTransaction; } MetaProduct;
typedef struct { char *id, *localizedTitle, *localizedDescription, *localizedPrice, *currency; double price; } Product;
typedef struct { char *iOSStoreReceipt; int iOSDeprecatedReceipt; } MetaPurchase;
typedef struct { char *orderId, *productId, *data, *androidSignature; } Purchase;
typedef struct { int isError; char *reasons; int statusCode; } GACCTError;
typedef struct { GACCTError error; int CurrentFreeCoin, CurrentPaidCoin, AdditionalFreeCoin, AdditionalPaidCoin; } MetaVerify;
typedef struct { double price; int active; } ChargeLimit;

typedef struct { Purchase purchase; int finished, verified; } Order;

static SendMessageFn sendMessage;
static char listenerName[256];
static char outcome[16] = "unpaid";
static int activity, ready, ios;
static Product *products;
static int productCount;
static Order *orders;
static int orderCount;
static char *userAgent;
static int birthYear, birthMonth, birthDay; /* birthMonth 0: no age kept */
static int paidCoins;

/* A result block: Header, the meta padded to the items' alignment, then the items. */
#define META(h) ((char *)(h) + (h)->headerSize)
#define ITEM(h, i) (META(h) + (h)->metaSize + (size_t)(h)->contentSize * (i))

static Header *newBlock(size_t metaSize, size_t contentSize, int capacity)
{
    size_t paddedMetaSize = (metaSize + 7) & ~(size_t)7;
    Header *h = calloc(1, sizeof(Header) + paddedMetaSize + contentSize * capacity);
    h->headerSize = sizeof(Header);
    h->metaSize = paddedMetaSize;
    h->contentSize = contentSize;
    h->dataBlock = malloc(sizeof(char *));
    return h;
}

/* Every string of a block is its own copy, listed in dataBlock for the managed side to free. */
static char *blockString(Header *h, const char *s)
{
    if(!s) return NULL;
    h->dataBlock = realloc(h->dataBlock, (h->dataBlockCount + 1) * sizeof(char *));
    return h->dataBlock[h->dataBlockCount++] = strdup(s);
}

static void send(const char *method, const char *message)
{
    if(sendMessage && listenerName[0]) sendMessage(listenerName, method, message);
}

static void sendBlock(const char *method, Header *h)
{
    char address[32];
    snprintf(address, sizeof address, "%lx", (unsigned long)(uintptr_t)h);
    send(method, address);
}

static int empty(const char *s)
{
    return !s || !*s;
}

static Product *findProduct(const char *id)
{
    for(int i = 0; i < productCount; ++i) if(strcmp(products[i].id, id) == 0) return &products[i];
    return NULL;
}

static Order *findOrder(const char *orderId)
{
    for(int i = 0; i < orderCount; ++i) if(strcmp(orders[i].purchase.orderId, orderId) == 0) return &orders[i];
    return NULL;
}

static void addPurchase(Header *h, const Purchase *p)
{
    Purchase *item = (Purchase *)ITEM(h, h->contentCount++);
    *item = (Purchase){ blockString(h, p->orderId), blockString(h, p->productId), blockString(h, p->data), blockString(h, p->androidSignature) };
}

/* ---- the stand-in's own exports ---- */

void PaymentKitStub_setSendMessage(SendMessageFn fn)
{
    sendMessage = fn;
}

void PaymentKitStub_addProduct(const char *id, const char *title, const char *description, double price, const char *currency)
{
    char localizedPrice[64];
    snprintf(localizedPrice, sizeof localizedPrice, "%g %s", price, currency);
    products = realloc(products, (productCount + 1) * sizeof(Product));
    products[productCount++] = (Product){ strdup(id), strdup(title), strdup(description), strdup(localizedPrice), strdup(currency), price };
}

void PaymentKitStub_setOutcome(const char *value)
{
    snprintf(outcome, sizeof outcome, "%s", value);
}

/* ---- store ---- */

void PaymentKit_setEventListenerName(const char *name)
{
    snprintf(listenerName, sizeof listenerName, "%s", name);
}

void PaymentKit_setCurrentActivity(void)
{
    activity = 1;
}

static void setup(const char *key, const char *reason)
{
    ready = activity && !empty(key);
    if(ready) send("__PaymentKit__OnSetupSucceeded", "setup succeeded");
    else send("__PaymentKit__OnSetupFailed", activity ? reason : "no activity is bound");
}

void PaymentKit_initAndroid(const char *publicKey, int useActivityController)
{
    setup(publicKey, "public key is empty");
}

void PaymentKit_initAndroidWithResourceId(const char *resourceId, int useActivityController)
{
    setup(resourceId, "resource id is empty");
}

void PaymentKit_initIOS(void)
{
    ready = ios = 1;
    send("__PaymentKit__OnSetupSucceeded", "setup succeeded");
}

void PaymentKit_requestProductDetails(const char **productIds, int length)
{
    if(!ready) {
        send("__PaymentKit__OnQueryInventoryFailed", "store is not set up");
        return;
    }
    Header *h = newBlock(sizeof(MetaProduct), sizeof(Product), length);
    ((MetaProduct *)META(h))->iOSDoesAddPaymentTransaction = ios;
    for(int i = 0; i < length; ++i) {
        Product *p = findProduct(productIds[i]);
        if(!p) continue;
        Product *item = (Product *)ITEM(h, h->contentCount++);
        *item = (Product){ blockString(h, p->id), blockString(h, p->localizedTitle), blockString(h, p->localizedDescription),
            blockString(h, p->localizedPrice), blockString(h, p->currency), p->price };
    }
    sendBlock("__PaymentKit__OnUpdateProductDetails", h);
}

/* Sends the unfinished orders from index first on in one block; none sends nothing. */
static void sendOrders(int first)
{
    char receipt[1024] = "receipt";
    Header *h = newBlock(sizeof(MetaPurchase), sizeof(Purchase), orderCount - first);
    for(int i = first; i < orderCount; ++i) {
        if(orders[i].finished) continue;
        addPurchase(h, &orders[i].purchase);
        size_t n = strlen(receipt);
        snprintf(receipt + n, sizeof receipt - n, " %s", orders[i].purchase.orderId);
    }
    if(!h->contentCount) {
        free(h->dataBlock);
        free(h);
        return;
    }
    ((MetaPurchase *)META(h))->iOSStoreReceipt = blockString(h, receipt);
    sendBlock("__PaymentKit__OnPurchaseSucceeded", h);
}

void PaymentKit_startPayment(const char *productId)
{
    int paid = 0;
    int owned = 0;
    for(int i = 0; i < orderCount; ++i) owned |= !orders[i].finished && strcmp(orders[i].purchase.productId, productId) == 0;

    if(!ready) send("__PaymentKit__OnPurchaseFailed", "store is not set up");
    else if(!findProduct(productId)) send("__PaymentKit__OnPurchaseFailed", "unknown product");
    else if(owned) send("__PaymentKit__OnPurchaseAlreadyOwned", "product has an unfinished order");
    else if(strcmp(outcome, "deferred") == 0) send("__PaymentKit__OnPurchaseDeferred", productId);
    else if(strcmp(outcome, "paid") != 0) send("__PaymentKit__OnPurchaseCanceled", "canceled by the user");
    else {
        char orderId[32], data[256];
        snprintf(orderId, sizeof orderId, "ORDER-%d", orderCount + 1);
        snprintf(data, sizeof data, "{\"orderId\":\"%s\",\"productId\":\"%s\"}", orderId, productId);
        orders = realloc(orders, (orderCount + 1) * sizeof(Order));
        orders[orderCount++] = (Order){ { strdup(orderId), strdup(productId), strdup(data), NULL }, 0, 0 };
        sendOrders(orderCount - 1);
        paid = 1;
    }
    send("__PaymentKit__OnPurchaseFinished", paid ? "success" : "failure");
}

void PaymentKit_resumePayment(void)
{
    sendOrders(0);
}

void PaymentKit_finishedPaymentTransaction(const char *orderId)
{
    Order *order = findOrder(orderId);
    if(order) order->finished = 1;
}

/* ---- game account server ---- */

void GACCT_setUserAgent(const char *value)
{
    free(userAgent);
    userAgent = strdup(value);
}

static const char *refused(const char *url, const char *token)
{
    return empty(url) ? "url is empty" : empty(token) ? "token is empty" : empty(userAgent) ? "no user agent is set" : NULL;
}

/* Every meta starts with its GACCTError. */
static void answer(const char *method, Header *h, const char *reason)
{
    GACCTError *error = (GACCTError *)META(h);
    error->isError = reason != NULL;
    error->statusCode = reason ? 400 : 200;
    error->reasons = blockString(h, reason);
    if(reason) h->contentCount = 0;
    sendBlock(method, h);
}

void GACCT_sendAge(const char *url, const char *token, int year, int month, int day)
{
    const char *reason = refused(url, token);
    if(!reason && (month < 1 || month > 12 || day < 1 || day > 31)) reason = "birth date is out of range";
    if(!reason) {
        birthYear = year;
        birthMonth = month;
        birthDay = day;
    }
    answer("__GACCT__OnAgeResponse", newBlock(sizeof(GACCTError), 0, 0), reason);
}

void GACCT_sendChargeLimit(const char *url, const char *token, const char *currency, const double *prices, int count)
{
    const char *reason = refused(url, token);
    if(!reason && !birthMonth) reason = "no age is kept";

    time_t now = time(NULL);
    struct tm *today = localtime(&now);
    int age = today->tm_year + 1900 - birthYear;
    if(today->tm_mon + 1 < birthMonth || (today->tm_mon + 1 == birthMonth && today->tm_mday < birthDay)) --age;
    double limit = age < 16 ? 5000 : age < 20 ? 10000 : -1; /* -1: no limit */

    Header *h = newBlock(sizeof(GACCTError), sizeof(ChargeLimit), count);
    for(int i = 0; i < count; ++i) {
        ChargeLimit *item = (ChargeLimit *)ITEM(h, h->contentCount++);
        *item = (ChargeLimit){ prices[i], limit < 0 || prices[i] <= limit };
    }
    answer("__GACCT__OnChargeLimitResponse", h, reason);
}

void GACCT_sendVerify(const char *url, const char *token, const MetaPurchase *meta, const Purchase *purchases, int purchaseCount,
    const Product *asked, int askedCount)
{
    const char *reason = refused(url, token);
    Header *h = newBlock(sizeof(MetaVerify), sizeof(Purchase), purchaseCount);
    MetaVerify *verify = (MetaVerify *)META(h);
    for(int i = 0; !reason && i < purchaseCount; ++i) {
        Order *order = findOrder(purchases[i].orderId);
        const Product *product = NULL;
        for(int j = 0; j < askedCount; ++j) if(strcmp(asked[j].id, purchases[i].productId) == 0) product = &asked[j];
        if(!order || order->verified || !product) continue;
        order->verified = 1;
        verify->AdditionalPaidCoin += (int)product->price;
        addPurchase(h, &purchases[i]);
    }
    paidCoins += verify->AdditionalPaidCoin;
    verify->CurrentPaidCoin = paidCoins;
    if(!reason && !h->contentCount) reason = "no purchase could be verified";
    answer("__GACCT__OnVerifyResponse", h, reason);
}
