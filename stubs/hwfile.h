/*
 * Reader of the simulated PXI hardware file that every native stand-in in stubs/ serves its
 * answers from. The file's path is taken from the environment variable PXI_HW_FILE; its format is
 * described at the top of stubs/sample/hardware.txt.
 */
#ifndef HWFILE_H
#define HWFILE_H

#define HW_MAX_FIELDS 64

struct hw_record {
    char *kind;
    int count;
    char *key[HW_MAX_FIELDS];
    char *value[HW_MAX_FIELDS];
};

/* The n-th record (from 0) of the given kind, or NULL. Returns NULL too when the file cannot be read. */
struct hw_record *hw_nth(const char *kind, int n);
/* The n-th record (from 1) of the kind whose vendor and model match, ignoring case. */
struct hw_record *hw_instance(const char *kind, const char *vendor, const char *model, int n);
/* The record of the kind whose addr field is the given address. */
struct hw_record *hw_by_addr(const char *kind, const char *addr);
/* A field's text, or NULL when the record does not have it. */
const char *hw_get(const struct hw_record *r, const char *key);
/* A field's number (decimal, or hexadecimal with base 16) into *value; 0 when the field is missing. */
int hw_int(const struct hw_record *r, const char *key, int base, long long *value);
/* The n-th (from 1) range of the record's "res" field; *io is 1 for an I/O range, 0 for memory. */
int hw_range(const struct hw_record *r, int n, int *io, unsigned long long *base, unsigned long long *end);
/* Copies text into a buffer of size bytes, cut to fit. */
void hw_copy(char *dest, const char *text, int size);
/* The path of the file named name in the folder that PXI_STATE_DIR names; 0 when it is not set. */
int hw_state_path(const char *name, char *path, int size);
/* Writes text into the file named name in the folder that PXI_STATE_DIR names. Returns 0 on failure. */
int hw_write_state(const char *name, const char *text);

#endif
