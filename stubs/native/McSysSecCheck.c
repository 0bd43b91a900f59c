/*
 * Stand-in for the antivirus vendor's McSysSecCheck.dll, which McAfeeAPI.cs calls and which
 * doesn't exist here. Built as libMcSysSecCheck.so beside the program, where Mono finds it by
 * name. Each call answers with the XML text of a file: MCSYSSECCHECK_SUMMARY_FILE (else
 * summary-protection-status.xml) and MCSYSSECCHECK_STATUS_FILE (else protection-status.xml),
 * as a BSTR laid out the way Mono allocates and frees one here: a 4-byte byte count, then the
 * UTF-16 text and a terminator, from malloc.
 */
#include <stdio.h>
#include <stdlib.h>
#include "utf16.h"

#define E_FAIL ((int)0x80004005)
#define E_OUTOFMEMORY ((int)0x8007000E)

static int answer_from_file(const char *variable, const char *fallback, uint16_t **bstr)
{
    const char *path = getenv(variable);
    FILE *f = fopen(path ? path : fallback, "rb");
    unsigned char *bytes;
    uint32_t *block;
    long len;
    if (!f) return E_FAIL;
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    rewind(f);
    bytes = malloc(len > 0 ? len : 1);
    block = malloc(sizeof(uint32_t) + (len + 1) * sizeof(uint16_t));
    if (!bytes || !block || fread(bytes, 1, len, f) != (size_t)len) {
        free(bytes);
        free(block);
        fclose(f);
        return bytes && block ? E_FAIL : E_OUTOFMEMORY;
    }
    fclose(f);
    block[0] = (uint32_t)(utf8_to_utf16(bytes, len, (uint16_t *)(block + 1)) * sizeof(uint16_t));
    free(bytes);
    if (*bstr) free((char *)*bstr - sizeof(uint32_t));
    *bstr = (uint16_t *)(block + 1);
    return 0;
}

int GetSummaryProtectionStatus(uint16_t **summary)
{
    return answer_from_file("MCSYSSECCHECK_SUMMARY_FILE", "summary-protection-status.xml", summary);
}

int GetMcAfeeProtectionStatus(uint16_t **status)
{
    return answer_from_file("MCSYSSECCHECK_STATUS_FILE", "protection-status.xml", status);
}
