/*
 * Stand-in for bbappapi.dll, the native API library of the handheld RFID reader, and for the
 * reader behind it. Neither exists on these machines, so this file simulates one reader in
 * static variables: every export that src/BBRFReader.cs imports, with the same names and types.
 * DES is real, done by OpenSSL's libcrypto. Built by bbappapi.targets into the output folder
 * under the file name bbappapi.dll.
 *
 * Input data arrays and the result buffers filled here hold a count byte followed by that many
 * bytes; a NULL input array is empty.
 */
#define OPENSSL_API_COMPAT 10101
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/des.h>

typedef struct
{
    uint32_t baudrate;
    int8_t protocol;
} CommSettings;

typedef struct
{
    uint32_t baudrate;
    int8_t protocol;
    uint8_t stationID;
} ReaderSettings;

static int commOpen, icCommOpen, slotPowered[2], samReplyPending;
static uint32_t commBaudRate, commTimeout;
static uint8_t commProtocol, readerId, debugOutputState, desfireSAMTimeout;
static int16_t readerType;
static uint8_t readerReply[256], samReply[256];
static char debugTrace[4096];

/* Writes the head bytes, then the bytes of a count-prefixed block, into pbyOut as one
   count-prefixed reply of at most 255 bytes, and returns its count. */
static uint32_t Reply(uint8_t *pbyOut, const void *pHead, size_t nHead, const uint8_t *pbyBlock)
{
    size_t nBlock = pbyBlock ? pbyBlock[0] : 0;
    if (nHead > 255)
        nHead = 255;
    if (nHead + nBlock > 255)
        nBlock = 255 - nHead;
    if (nHead > 0)
        memcpy(pbyOut + 1, pHead, nHead);
    if (nBlock > 0)
        memcpy(pbyOut + 1 + nHead, pbyBlock + 1, nBlock);
    pbyOut[0] = (uint8_t)(nHead + nBlock);
    return pbyOut[0];
}

int8_t BBRFReader_OpenComm(const char *strCommDevice, uint8_t byAutoDetect, CommSettings *pCommsetting)
{
    if (strCommDevice == NULL || strCommDevice[0] == '\0')
        return -1;
    commBaudRate = pCommsetting->baudrate;
    commProtocol = (uint8_t)pCommsetting->protocol;
    commOpen = 1;
    return 0;
}

void BBRFReader_CloseComm(void)
{
    commOpen = 0;
}

void BBRFReader_EmptyCommRcvBuffer(void)
{
    readerReply[0] = 0;
}

int8_t BBRFReader_GetResumeState(void)
{
    return 0;
}

void BBRFReader_SetCommBaudrate(uint32_t dwBaudRate)
{
    commBaudRate = dwBaudRate;
}

uint32_t BBRFReader_GetCommBaudrate(void)
{
    return commBaudRate;
}

void BBRFReader_SetCommProtocol(uint8_t byProtocol)
{
    commProtocol = byProtocol;
}

uint32_t BBRFReader_GetCommProtocol(void)
{
    return commProtocol;
}

void BBRFReader_SetCommTimeout(uint32_t dwTimeout)
{
    commTimeout = dwTimeout;
}

uint32_t BBRFReader_GetCommTimeout(void)
{
    return commTimeout;
}

uint32_t BBRFReader_OpenReader(uint8_t byId, int16_t sReaderType)
{
    if (!commOpen)
        return 1;
    readerId = byId;
    readerType = sReaderType;
    return 0;
}

uint32_t BBRFReader_CloseReader(void)
{
    return 0;
}

uint32_t BBRFReader_ResetReader(void)
{
    readerReply[0] = 0;
    debugTrace[0] = '\0';
    return 0;
}

void BBRFReader_GetReaderConfigA(ReaderSettings *tSet)
{
    tSet->baudrate = commBaudRate;
    tSet->protocol = (int8_t)commProtocol;
    tSet->stationID = readerId;
}

char *BBRFReader_GetReaderType(char *szDeviceVersion)
{
    sprintf(szDeviceVersion, "RF reader type %d", readerType);
    return strdup(szDeviceVersion);
}

int8_t BBRFReader_GetDebugOutputState(void)
{
    return (int8_t)debugOutputState;
}

void BBRFReader_SetDebugOutputState(uint8_t byActive)
{
    debugOutputState = byActive;
}

char *BBRFReader_GetDebugOutput(char *abyBuffer)
{
    strcpy(abyBuffer, debugTrace);
    debugTrace[0] = '\0';
    return strdup(abyBuffer);
}

uint32_t BBRFReader_SendCommand(const char *szReaderCmd, const uint8_t *abyData)
{
    size_t nTrace = strlen(debugTrace);
    if (!commOpen)
        return 1;
    if (debugOutputState)
        snprintf(debugTrace + nTrace, sizeof debugTrace - nTrace, "%s\n", szReaderCmd);
    Reply(readerReply, szReaderCmd, strlen(szReaderCmd), abyData);
    return 0;
}

uint32_t BBRFReader_GetData(uint8_t *abyResultBuf)
{
    uint32_t dwCount = readerReply[0];
    memcpy(abyResultBuf, readerReply, dwCount + 1);
    readerReply[0] = 0;
    return dwCount;
}

/* The simulated reader answers at once, so no timeout is waited on. */
uint32_t BBRFReader_GetDataTimeout(uint8_t *abyResultBuf, uint32_t dwTimeout)
{
    return BBRFReader_GetData(abyResultBuf);
}

uint32_t BBRFReader_SendCommandGetData(const char *szReaderCmd, const uint8_t *abyData, uint8_t *abyResultBuf)
{
    if (BBRFReader_SendCommand(szReaderCmd, abyData) != 0)
        return 0;
    return BBRFReader_GetData(abyResultBuf);
}

uint32_t BBRFReader_SendCommandGetDataTimeout(const char *szReaderCmd, const uint8_t *abyData, uint8_t *abyResultBuf, int32_t nTimeout)
{
    return BBRFReader_SendCommandGetData(szReaderCmd, abyData, abyResultBuf);
}

uint32_t BBRFReader_DESFire(uint8_t byCommand, const uint8_t *abyData, uint8_t *abyResultBuf)
{
    return commOpen ? Reply(abyResultBuf, &byCommand, 1, abyData) : 0;
}

uint32_t BBRFReader_Calypso(uint8_t byCommand, const uint8_t *abyData, uint8_t *abyResultBuf)
{
    return BBRFReader_DESFire(byCommand, abyData, abyResultBuf);
}

int8_t BBRFReader_GetDESFireSAMTimeout(void)
{
    return (int8_t)desfireSAMTimeout;
}

void BBRFReader_SetDESFireSAMTimeout(uint8_t byTimeout)
{
    desfireSAMTimeout = byTimeout;
}

/* ECB over the nLength / 8 whole blocks of abyData: byOptions 0 is single DES with an 8-byte
   key, any other value two-key triple DES with a 16-byte key. */
static char *DES(uint8_t byOptions, const uint8_t *abyKey, const uint8_t *abyData, int32_t nLength, uint8_t *abyBuffer, int enc)
{
    DES_key_schedule ks1, ks2;
    int32_t i;
    DES_set_key_unchecked((const_DES_cblock *)abyKey, &ks1);
    if (byOptions != 0)
        DES_set_key_unchecked((const_DES_cblock *)(abyKey + 8), &ks2);
    for (i = 0; i + 8 <= nLength; i += 8)
    {
        if (byOptions == 0)
            DES_ecb_encrypt((const_DES_cblock *)(abyData + i), (DES_cblock *)(abyBuffer + i), &ks1, enc);
        else
            DES_ecb3_encrypt((const_DES_cblock *)(abyData + i), (DES_cblock *)(abyBuffer + i), &ks1, &ks2, &ks1, enc);
    }
    return NULL;
}

char *BBRFReader_DESEncrypt(uint8_t byOptions, const uint8_t *abyKey, const uint8_t *abyData, int32_t nLength, uint8_t *abyBuffer)
{
    return DES(byOptions, abyKey, abyData, nLength, abyBuffer, DES_ENCRYPT);
}

char *BBRFReader_DESDecrypt(uint8_t byOptions, const uint8_t *abyKey, const uint8_t *abyData, int32_t nLength, uint8_t *abyBuffer)
{
    return DES(byOptions, abyKey, abyData, nLength, abyBuffer, DES_DECRYPT);
}

/* The IC link: every call but OpenICComm and CloseICComm answers 0 (false) and writes nothing
   while it is closed. bIsSAM picks the SAM slot, slot byte 1, else the IC card slot, 0. */
int BBRFReader_OpenICComm(void)
{
    icCommOpen = 1;
    return 1;
}

int BBRFReader_CloseICComm(void)
{
    icCommOpen = slotPowered[0] = slotPowered[1] = 0;
    return 1;
}

/* Powers the slot on or off and answers with the slot byte, then the input bytes. */
static int Power(int bIsSAM, int bOn, const uint8_t *pbyInputParam, uint8_t *pbyResultBuf)
{
    uint8_t bySlot = bIsSAM ? 1 : 0;
    if (!icCommOpen)
        return 0;
    slotPowered[bySlot] = bOn;
    Reply(pbyResultBuf, &bySlot, 1, pbyInputParam);
    return 1;
}

int BBRFReader_ICPowerOn(int bIsSAM, const uint8_t *pbyInputParam, uint8_t *pbyResultBuf)
{
    return Power(bIsSAM, 1, pbyInputParam, pbyResultBuf);
}

int BBRFReader_ICPowerDown(int bIsSAM, uint8_t *pbyResultBuf)
{
    return Power(bIsSAM, 0, NULL, pbyResultBuf);
}

int BBRFReader_ICChangePPS(int bIsSAM, const uint8_t *pbyInputParam, uint8_t *pbyResultBuf)
{
    uint8_t bySlot = bIsSAM ? 1 : 0;
    if (!icCommOpen || !slotPowered[bySlot])
        return 0;
    Reply(pbyResultBuf, &bySlot, 1, pbyInputParam);
    return 1;
}

int BBRFReader_GetICStatus(int bIsSAM, uint8_t *pbyResponBuf)
{
    uint8_t abyStatus[2] = { bIsSAM ? 1 : 0, 0 };
    if (!icCommOpen)
        return 0;
    abyStatus[1] = (uint8_t)slotPowered[abyStatus[0]];
    Reply(pbyResponBuf, abyStatus, 2, NULL);
    return 1;
}

int BBRFReader_SAMSlotIOMode(int bIsSAM, uint8_t byMode, uint8_t *pbyResultBuf)
{
    uint8_t abyMode[2] = { bIsSAM ? 1 : 0, byMode };
    if (!icCommOpen)
        return 0;
    Reply(pbyResultBuf, abyMode, 2, NULL);
    return 1;
}

int BBRFReader_SAMDefType(uint8_t bySAMSelectType, uint8_t bySlotSAM, uint8_t *pbyResultBuf)
{
    uint8_t abyType[2] = { bySAMSelectType, bySlotSAM };
    if (!icCommOpen)
        return 0;
    Reply(pbyResultBuf, abyType, 2, NULL);
    return 1;
}

int BBRFReader_ICDefType(uint8_t byICSelectType, uint8_t *pbyResultBuf)
{
    if (!icCommOpen)
        return 0;
    Reply(pbyResultBuf, &byICSelectType, 1, NULL);
    return 1;
}

int BBRFReader_ICChangebaudrate(uint32_t dwBaudRate, uint8_t *pbyResultBuf)
{
    uint8_t abyRate[4] = { dwBaudRate, dwBaudRate >> 8, dwBaudRate >> 16, dwBaudRate >> 24 };
    if (!icCommOpen)
        return 0;
    Reply(pbyResultBuf, abyRate, 4, NULL);
    return 1;
}

int BBRFReader_SendSAMCommand(int bIsSAM, const uint8_t *pbyInputData)
{
    if (!icCommOpen || !slotPowered[bIsSAM ? 1 : 0])
        return 0;
    Reply(samReply, "", 0, pbyInputData);
    samReplyPending = 1;
    return 1;
}

int BBRFReader_GetSAMData(uint8_t *pbyResultBuf)
{
    if (!icCommOpen || !samReplyPending)
        return 0;
    memcpy(pbyResultBuf, samReply, samReply[0] + 1);
    samReplyPending = 0;
    return 1;
}

/* The simulated card answers at once, so no timeout is waited on. */
int BBRFReader_GetSAMDataTimeout(uint8_t *pbyResultBuf, uint32_t dwTimeout)
{
    return BBRFReader_GetSAMData(pbyResultBuf);
}

int BBRFReader_GetICVersion(char *pGetVersion, uint8_t *byLengthOfData)
{
    if (!icCommOpen)
        return 0;
    strcpy(pGetVersion, "IC stand-in 1.0");
    *byLengthOfData = (uint8_t)strlen(pGetVersion);
    return 1;
}
