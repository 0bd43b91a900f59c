/*
 * Part of the native stand-ins in this folder: UTF-8 and UTF-16 conversion for the Windows-style
 * wide strings that Mono hands to them. Characters outside the Basic Multilingual Plane aren't
 * needed by their callers and are not handled.
 */
#ifndef STUBS_UTF16_H
#define STUBS_UTF16_H

#include <stdint.h>
#include <stdlib.h>

/* Decodes len bytes of UTF-8 into out, which holds len + 1 units; returns the units written. */
static inline size_t utf8_to_utf16(const unsigned char *in, size_t len, uint16_t *out)
{
    size_t i = 0, n = 0;
    while (i < len) {
        unsigned char c = in[i];
        if (c < 0x80) {
            out[n++] = c;
            i += 1;
        } else if ((c & 0xE0) == 0xC0 && i + 1 < len) {
            out[n++] = (uint16_t)(((c & 0x1F) << 6) | (in[i + 1] & 0x3F));
            i += 2;
        } else if ((c & 0xF0) == 0xE0 && i + 2 < len) {
            out[n++] = (uint16_t)(((c & 0x0F) << 12) | ((in[i + 1] & 0x3F) << 6) | (in[i + 2] & 0x3F));
            i += 3;
        } else {
            out[n++] = 0xFFFD;
            i += 1;
        }
    }
    out[n] = 0;
    return n;
}

/* Encodes a NUL-terminated UTF-16 string as a new NUL-terminated UTF-8 string; free it after use. */
static inline char *utf16_to_utf8(const uint16_t *in)
{
    size_t len = 0, n = 0;
    while (in[len]) len++;
    char *out = malloc(len * 3 + 1);
    if (!out) return NULL;
    for (size_t i = 0; i < len; i++) {
        uint16_t c = in[i];
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
    return out;
}

#endif
