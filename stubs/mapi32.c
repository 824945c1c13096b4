/* Stand-in for the mail client's Simple MAPI (MAPI32.DLL), which these machines lack. Built as
   libMAPI32.DLL.so for Mono to load; in place of a mail window, MAPISendMail prints the message
   it was given on standard output. */
#include <stdio.h>
#include <stdint.h>

typedef struct { uint32_t reserved, recipClass; char *name, *address; uint32_t eidSize; void *entryId; } MapiRecipDesc;
typedef struct { uint32_t reserved, flags, position; char *pathName, *fileName; void *fileType; } MapiFileDesc;
typedef struct {
	uint32_t reserved;
	char *subject, *noteText, *messageType, *dateReceived, *conversationId;
	uint32_t flags;
	MapiRecipDesc *originator;
	uint32_t recipCount;
	MapiRecipDesc *recips;
	uint32_t fileCount;
	MapiFileDesc *files;
} MapiMessage;

static uintptr_t lastSession;

uint32_t MAPILogon(uintptr_t uiParam, char *profileName, char *password, uint32_t flags, uint32_t reserved, uintptr_t *session)
{
	*session = ++lastSession;
	return 0;
}

uint32_t MAPISendMail(uintptr_t session, uintptr_t uiParam, MapiMessage *message, uint32_t flags, uint32_t reserved)
{
	static const char *classes[] = { "From", "To", "Cc", "Bcc" };
	for (uint32_t i = 0; i < message->recipCount; i++)
		printf("%s: %s\n", classes[message->recips[i].recipClass & 3], message->recips[i].address);
	printf("Subject: %s\n\n%s\n", message->subject, message->noteText);
	for (uint32_t i = 0; i < message->fileCount; i++)
		printf("Attachment: %s (%s)\n", message->files[i].fileName, message->files[i].pathName);
	fflush(stdout);
	return 0;
}

uint32_t MAPILogoff(uintptr_t session, uintptr_t uiParam, uint32_t flags, uint32_t reserved)
{
	return 0;
}
