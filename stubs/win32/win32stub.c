/*
 * Stand-in for the Windows libraries httpapi.dll and user32.dll, which don't exist under Mono.
 * Mono maps both names to this library through the <dllmap> entries of the program's .config.
 * Only the functions the program calls are here:
 *   HttpInitialize, HttpTerminate      answer 0;
 *   HttpSetServiceConfiguration        keeps each URL prefix with its security descriptor, in this
 *                                      process only, answering 183 when the prefix is reserved;
 *   HttpDeleteServiceConfiguration     removes it, answering 2 when it is not reserved;
 *   SendMessage                        answers 0.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define NO_ERROR 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ALREADY_EXISTS 183

typedef struct { uint16_t major, minor; } HTTPAPI_VERSION;

/* HTTP_SERVICE_CONFIG_URLACL_SET: the URL prefix and the security descriptor, UTF-16 strings. */
typedef struct { const uint16_t *url_prefix; const uint16_t *security_descriptor; } URLACL_SET;

typedef struct reservation {
    uint16_t *url_prefix;
    uint16_t *security_descriptor;
    struct reservation *next;
} reservation;

static reservation *reservations = NULL;

static size_t wide_length(const uint16_t *s) {
    size_t n = 0;
    while (s[n]) n++;
    return n;
}

static uint16_t *wide_copy(const uint16_t *s) {
    size_t size = (wide_length(s) + 1) * sizeof(uint16_t);
    return memcpy(malloc(size), s, size);
}

static reservation **find(const uint16_t *url_prefix) {
    reservation **r = &reservations;
    size_t n = wide_length(url_prefix);
    while (*r && !(wide_length((*r)->url_prefix) == n && !memcmp((*r)->url_prefix, url_prefix, n * sizeof(uint16_t))))
        r = &(*r)->next;
    return r;
}

uint32_t HttpInitialize(HTTPAPI_VERSION version, uint32_t flags, void *reserved) {
    return NO_ERROR;
}

uint32_t HttpTerminate(uint32_t flags, void *reserved) {
    return NO_ERROR;
}

uint32_t HttpSetServiceConfiguration(void *service, uint32_t config_id, const URLACL_SET *info, int32_t length, void *overlapped) {
    reservation *r;
    if (*find(info->url_prefix))
        return ERROR_ALREADY_EXISTS;
    r = malloc(sizeof(reservation));
    r->url_prefix = wide_copy(info->url_prefix);
    r->security_descriptor = wide_copy(info->security_descriptor);
    r->next = reservations;
    reservations = r;
    return NO_ERROR;
}

uint32_t HttpDeleteServiceConfiguration(void *service, uint32_t config_id, const URLACL_SET *info, int32_t length, void *overlapped) {
    reservation **link = find(info->url_prefix), *r = *link;
    if (!r)
        return ERROR_FILE_NOT_FOUND;
    *link = r->next;
    free(r->url_prefix);
    free(r->security_descriptor);
    free(r);
    return NO_ERROR;
}

intptr_t SendMessage(void *window, uint32_t message, intptr_t wparam, intptr_t lparam) {
    return 0;
}
