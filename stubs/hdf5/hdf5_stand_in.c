/*
 * Stand-in for the HDF5 1.8 native library (libhdf5.so, and the names hdf5-vc140-1_8_14.dll and
 * hdf5_hl-vc140-1_8_14.dll that the C# DllImports ask for). HDF5 1.8 is not served on these
 * machines; this file exports the 1.8-style entry points and variables that Melviren.HDF5.Interop
 * calls, with 32-bit int ids, and hands every call on to Debian's HDF5 1.10
 * (libhdf5_serial.so.103 and libhdf5_serial_hl.so.100), which does all the real work.
 *
 * A 1.10 id is (kind << 56) | serial; here it becomes (kind << 24) | serial, which stays positive
 * and distinct while a process has fewer than 2^24 ids of one kind. Values <= 0 pass through:
 * 0 is H5P_DEFAULT and the default error stack, negatives are failures (and -1 the object
 * reference space). The real libraries are opened RTLD_LOCAL so that they never bind to these
 * exports, which carry the same names as theirs.
 */
#include <dlfcn.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>

typedef int64_t hid_t;
typedef int herr_t;
typedef int htri_t;
typedef uint64_t hsize_t;

/* ---- id mapping ---- */

#define SERIAL_MASK ((((hid_t)1) << 56) - 1)

static int iid(hid_t id)
{
    if (id <= 0)
        return (int)id;
    if ((id & SERIAL_MASK) >= (1 << 24))
        return -1;
    return (int)(((id >> 56) << 24) | (id & SERIAL_MASK));
}

static hid_t hid(int id)
{
    if (id <= 0)
        return id;
    return ((hid_t)(id >> 24) << 56) | (id & 0xFFFFFF);
}

/* ---- the real functions, taken with dlsym ---- */

static herr_t (*r_H5open)(void);
static herr_t (*r_H5get_libversion)(unsigned *, unsigned *, unsigned *);
static herr_t (*r_H5free_memory)(void *);
static hid_t (*r_H5Acreate2)(hid_t, const char *, hid_t, hid_t, hid_t, hid_t);
static hid_t (*r_H5Aopen)(hid_t, const char *, hid_t);
static herr_t (*r_H5Aclose)(hid_t);
static hid_t (*r_H5Aget_space)(hid_t);
static hid_t (*r_H5Aget_type)(hid_t);
static herr_t (*r_H5Aread)(hid_t, hid_t, void *);
static herr_t (*r_H5Awrite)(hid_t, hid_t, const void *);
static herr_t (*r_H5Aiterate2)(hid_t, int, int, hsize_t *, void *, void *);
static htri_t (*r_H5Aexists)(hid_t, const char *);
static herr_t (*r_H5Adelete)(hid_t, const char *);
static hid_t (*r_H5Dopen2)(hid_t, const char *, hid_t);
static hid_t (*r_H5Dget_type)(hid_t);
static herr_t (*r_H5Dclose)(hid_t);
static hid_t (*r_H5Eget_current_stack)(void);
static int64_t (*r_H5Eget_num)(hid_t);
static int64_t (*r_H5Eget_msg)(hid_t, void *, char *, size_t);
static herr_t (*r_H5Ewalk2)(hid_t, int, void *, void *);
static hid_t (*r_H5Fcreate)(const char *, unsigned, hid_t, hid_t);
static hid_t (*r_H5Fopen)(const char *, unsigned, hid_t);
static herr_t (*r_H5Fclose)(hid_t);
static htri_t (*r_H5Fis_hdf5)(const char *);
static int64_t (*r_H5Fget_obj_count)(hid_t, unsigned);
static hid_t (*r_H5Gcreate2)(hid_t, const char *, hid_t, hid_t, hid_t);
static hid_t (*r_H5Gopen2)(hid_t, const char *, hid_t);
static herr_t (*r_H5Gclose)(hid_t);
static int (*r_H5Iget_type)(hid_t);
static int64_t (*r_H5Iget_name)(hid_t, char *, size_t);
static herr_t (*r_H5Literate)(hid_t, int, int, hsize_t *, void *, void *);
static htri_t (*r_H5Lexists)(hid_t, const char *, hid_t);
static herr_t (*r_H5Lmove)(hid_t, const char *, hid_t, const char *, hid_t, hid_t);
static herr_t (*r_H5Lcopy)(hid_t, const char *, hid_t, const char *, hid_t, hid_t);
static herr_t (*r_H5Ldelete)(hid_t, const char *, hid_t);
static hid_t (*r_H5Oopen)(hid_t, const char *, hid_t);
static herr_t (*r_H5Oclose)(hid_t);
static herr_t (*r_H5Ocopy)(hid_t, const char *, hid_t, const char *, hid_t, hid_t);
static herr_t (*r_H5Oget_info_by_name1)(hid_t, const char *, void *, hid_t);
static herr_t (*r_H5Rcreate)(void *, hid_t, const char *, int, hid_t);
static hid_t (*r_H5Rdereference2)(hid_t, hid_t, int, const void *);
static herr_t (*r_H5Rget_obj_type2)(hid_t, int, const void *, int *);
static hid_t (*r_H5Screate_simple)(int, const hsize_t *, const hsize_t *);
static herr_t (*r_H5Sclose)(hid_t);
static int64_t (*r_H5Sget_simple_extent_npoints)(hid_t);
static int (*r_H5Sget_simple_extent_dims)(hid_t, hsize_t *, hsize_t *);
static hid_t (*r_H5Tcopy)(hid_t);
static hid_t (*r_H5Tcreate)(int, size_t);
static herr_t (*r_H5Tclose)(hid_t);
static herr_t (*r_H5Tset_size)(hid_t, size_t);
static size_t (*r_H5Tget_size)(hid_t);
static herr_t (*r_H5Tset_cset)(hid_t, int);
static int (*r_H5Tget_cset)(hid_t);
static int (*r_H5Tget_nmembers)(hid_t);
static char *(*r_H5Tget_member_name)(hid_t, unsigned);
static hid_t (*r_H5Tget_member_type)(hid_t, unsigned);
static size_t (*r_H5Tget_member_offset)(hid_t, unsigned);
static htri_t (*r_H5Tequal)(hid_t, hid_t);
static herr_t (*r_H5Tinsert)(hid_t, const char *, size_t, hid_t);
static herr_t (*r_H5TBmake_table)(const char *, hid_t, const char *, hsize_t, hsize_t, size_t, const char **,
                                  const size_t *, const hid_t *, hsize_t, void *, int, const void *);
static herr_t (*r_H5TBread_table)(hid_t, const char *, size_t, const size_t *, const size_t *, void *);
static herr_t (*r_H5TBget_table_info)(hid_t, const char *, hsize_t *, hsize_t *);
static herr_t (*r_H5TBinsert_record)(hid_t, const char *, hsize_t, hsize_t, size_t, const size_t *, const size_t *,
                                     void *);
static herr_t (*r_H5TBdelete_record)(hid_t, const char *, hsize_t, hsize_t);
static herr_t (*r_H5TBget_field_info)(hid_t, const char *, char **, size_t *, size_t *, size_t *);
static herr_t (*r_H5TBwrite_fields_index)(hid_t, const char *, hsize_t, const int *, hsize_t, hsize_t, size_t,
                                          const size_t *, const size_t *, const void *);
static herr_t (*r_H5TBread_fields_index)(hid_t, const char *, hsize_t, const int *, hsize_t, hsize_t, size_t,
                                         const size_t *, const size_t *, void *);
static herr_t (*r_H5TBwrite_fields_name)(hid_t, const char *, const char *, hsize_t, hsize_t, size_t,
                                         const size_t *, const size_t *, const void *);
static herr_t (*r_H5TBread_fields_name)(hid_t, const char *, const char *, hsize_t, hsize_t, size_t,
                                        const size_t *, const size_t *, void *);

/* ---- the 1.8 variables: ids of the predefined types and default property lists ---- */

int H5T_NATIVE_INT_g, H5T_NATIVE_DOUBLE_g, H5T_C_S1_g, H5T_STD_REF_OBJ_g;
int H5P_LST_DATASET_ACCESS_g, H5P_LST_DATASET_CREATE_g, H5P_LST_DATASET_XFER_g;
int H5P_LST_LINK_ACCESS_g, H5P_LST_LINK_CREATE_g;

#define LOAD(lib, f) (*(void **)&r_##f = dlsym(lib, #f))
#define VARIABLE(lib, ours, theirs) (ours = iid(*(hid_t *)dlsym(lib, theirs)))

__attribute__((constructor)) static void load(void)
{
    void *core = dlopen("libhdf5_serial.so.103", RTLD_NOW | RTLD_LOCAL);
    void *hl = dlopen("libhdf5_serial_hl.so.100", RTLD_NOW | RTLD_LOCAL);
    if (core == NULL || hl == NULL) {
        fprintf(stderr, "HDF5 stand-in: %s\n", dlerror());
        return;
    }

    LOAD(core, H5open); LOAD(core, H5get_libversion); LOAD(core, H5free_memory);
    LOAD(core, H5Acreate2); LOAD(core, H5Aopen); LOAD(core, H5Aclose); LOAD(core, H5Aget_space);
    LOAD(core, H5Aget_type); LOAD(core, H5Aread); LOAD(core, H5Awrite); LOAD(core, H5Aiterate2);
    LOAD(core, H5Aexists); LOAD(core, H5Adelete);
    LOAD(core, H5Dopen2); LOAD(core, H5Dget_type); LOAD(core, H5Dclose);
    LOAD(core, H5Eget_current_stack); LOAD(core, H5Eget_num); LOAD(core, H5Eget_msg); LOAD(core, H5Ewalk2);
    LOAD(core, H5Fcreate); LOAD(core, H5Fopen); LOAD(core, H5Fclose); LOAD(core, H5Fis_hdf5);
    LOAD(core, H5Fget_obj_count);
    LOAD(core, H5Gcreate2); LOAD(core, H5Gopen2); LOAD(core, H5Gclose);
    LOAD(core, H5Iget_type); LOAD(core, H5Iget_name);
    LOAD(core, H5Literate); LOAD(core, H5Lexists); LOAD(core, H5Lmove); LOAD(core, H5Lcopy); LOAD(core, H5Ldelete);
    LOAD(core, H5Oopen); LOAD(core, H5Oclose); LOAD(core, H5Ocopy); LOAD(core, H5Oget_info_by_name1);
    LOAD(core, H5Rcreate); LOAD(core, H5Rdereference2); LOAD(core, H5Rget_obj_type2);
    LOAD(core, H5Screate_simple); LOAD(core, H5Sclose); LOAD(core, H5Sget_simple_extent_npoints);
    LOAD(core, H5Sget_simple_extent_dims);
    LOAD(core, H5Tcopy); LOAD(core, H5Tcreate); LOAD(core, H5Tclose); LOAD(core, H5Tset_size);
    LOAD(core, H5Tget_size); LOAD(core, H5Tset_cset); LOAD(core, H5Tget_cset); LOAD(core, H5Tget_nmembers);
    LOAD(core, H5Tget_member_name); LOAD(core, H5Tget_member_type); LOAD(core, H5Tget_member_offset);
    LOAD(core, H5Tequal); LOAD(core, H5Tinsert);
    LOAD(hl, H5TBmake_table); LOAD(hl, H5TBread_table); LOAD(hl, H5TBget_table_info);
    LOAD(hl, H5TBinsert_record); LOAD(hl, H5TBdelete_record); LOAD(hl, H5TBget_field_info);
    LOAD(hl, H5TBwrite_fields_index); LOAD(hl, H5TBread_fields_index);
    LOAD(hl, H5TBwrite_fields_name); LOAD(hl, H5TBread_fields_name);

    r_H5open();
    VARIABLE(core, H5T_NATIVE_INT_g, "H5T_NATIVE_INT_g");
    VARIABLE(core, H5T_NATIVE_DOUBLE_g, "H5T_NATIVE_DOUBLE_g");
    VARIABLE(core, H5T_C_S1_g, "H5T_C_S1_g");
    VARIABLE(core, H5T_STD_REF_OBJ_g, "H5T_STD_REF_OBJ_g");
    VARIABLE(core, H5P_LST_DATASET_ACCESS_g, "H5P_LST_DATASET_ACCESS_ID_g");
    VARIABLE(core, H5P_LST_DATASET_CREATE_g, "H5P_LST_DATASET_CREATE_ID_g");
    VARIABLE(core, H5P_LST_DATASET_XFER_g, "H5P_LST_DATASET_XFER_ID_g");
    VARIABLE(core, H5P_LST_LINK_ACCESS_g, "H5P_LST_LINK_ACCESS_ID_g");
    VARIABLE(core, H5P_LST_LINK_CREATE_g, "H5P_LST_LINK_CREATE_ID_g");
}

/* ---- H5 ---- */

int H5open(void) { return r_H5open(); }
int H5get_libversion(unsigned *major, unsigned *minor, unsigned *release)
{
    return r_H5get_libversion(major, minor, release);
}
int H5free_memory(void *ptr) { return r_H5free_memory(ptr); }

/* ---- callbacks: the C# operators take 32-bit ids and the 1.8 error record ---- */

typedef int (*iterate_op)(int, const char *, const void *, void *);
struct iterate_context { iterate_op op; void *data; };

static herr_t iterate_trampoline(hid_t id, const char *name, const void *info, void *context)
{
    struct iterate_context *c = context;
    return c->op(iid(id), name, info, c->data);
}

struct error_18 { int cls_id, maj_num, min_num; unsigned line; const char *func_name, *file_name, *desc; };
struct error_110 { hid_t cls_id, maj_num, min_num; unsigned line; const char *func_name, *file_name, *desc; };
typedef int (*walk_op)(unsigned, const struct error_18 *, void *);
struct walk_context { walk_op op; void *data; };

static herr_t walk_trampoline(unsigned n, const struct error_110 *e, void *context)
{
    struct walk_context *c = context;
    struct error_18 d = { iid(e->cls_id), iid(e->maj_num), iid(e->min_num), e->line,
                          e->func_name, e->file_name, e->desc };
    return c->op(n, &d, c->data);
}

/* ---- H5A ---- */

int H5Acreate2(int loc, const char *name, int type, int space, int acpl, int aapl)
{
    return iid(r_H5Acreate2(hid(loc), name, hid(type), hid(space), hid(acpl), hid(aapl)));
}
int H5Aopen(int loc, const char *name, int aapl) { return iid(r_H5Aopen(hid(loc), name, hid(aapl))); }
int H5Aclose(int attr) { return r_H5Aclose(hid(attr)); }
int H5Aget_space(int attr) { return iid(r_H5Aget_space(hid(attr))); }
int H5Aget_type(int attr) { return iid(r_H5Aget_type(hid(attr))); }
int H5Aread(int attr, int type, void *buf) { return r_H5Aread(hid(attr), hid(type), buf); }
int H5Awrite(int attr, int type, const void *buf) { return r_H5Awrite(hid(attr), hid(type), buf); }
int H5Aiterate2(int loc, int index, int order, hsize_t *n, iterate_op op, void *data)
{
    struct iterate_context c = { op, data };
    return r_H5Aiterate2(hid(loc), index, order, n, (void *)iterate_trampoline, &c);
}
int H5Aexists(int loc, const char *name) { return r_H5Aexists(hid(loc), name); }
int H5Adelete(int loc, const char *name) { return r_H5Adelete(hid(loc), name); }

/* ---- H5D ---- */

int H5Dopen2(int loc, const char *name, int dapl) { return iid(r_H5Dopen2(hid(loc), name, hid(dapl))); }
int H5Dget_type(int dataset) { return iid(r_H5Dget_type(hid(dataset))); }
int H5Dclose(int dataset) { return r_H5Dclose(hid(dataset)); }

/* ---- H5E ---- */

int H5Eget_current_stack(void) { return iid(r_H5Eget_current_stack()); }
int64_t H5Eget_num(int stack) { return r_H5Eget_num(hid(stack)); }
int64_t H5Eget_msg(int msg, uint64_t type, char *text, uint64_t size)
{
    return r_H5Eget_msg(hid(msg), (void *)(uintptr_t)type, text, size);
}
int H5Ewalk2(int stack, int direction, walk_op op, void *data)
{
    struct walk_context c = { op, data };
    return r_H5Ewalk2(hid(stack), direction, (void *)walk_trampoline, &c);
}

/* ---- H5F ---- */

int H5Fcreate(const char *name, unsigned flags, int fcpl, int fapl)
{
    return iid(r_H5Fcreate(name, flags, hid(fcpl), hid(fapl)));
}
int H5Fopen(const char *name, unsigned flags, int fapl) { return iid(r_H5Fopen(name, flags, hid(fapl))); }
int H5Fclose(int file) { return r_H5Fclose(hid(file)); }
int H5Fis_hdf5(const char *name) { return r_H5Fis_hdf5(name); }
int64_t H5Fget_obj_count(int file, int types) { return r_H5Fget_obj_count(hid(file), types); }

/* ---- H5G ---- */

int H5Gcreate2(int loc, const char *name, int lcpl, int gcpl, int gapl)
{
    return iid(r_H5Gcreate2(hid(loc), name, hid(lcpl), hid(gcpl), hid(gapl)));
}
int H5Gopen2(int loc, const char *name, int gapl) { return iid(r_H5Gopen2(hid(loc), name, hid(gapl))); }
int H5Gclose(int group) { return r_H5Gclose(hid(group)); }

/* ---- H5I ---- */

int H5Iget_type(int id) { return r_H5Iget_type(hid(id)); }
int H5Iget_name(int id, char *name, int size) { return r_H5Iget_name(hid(id), name, size); }

/* ---- H5L ---- */

int H5Literate(int group, int index, int order, hsize_t *idx, iterate_op op, void *data)
{
    struct iterate_context c = { op, data };
    return r_H5Literate(hid(group), index, order, idx, (void *)iterate_trampoline, &c);
}
int H5Lexists(int loc, const char *name, int lapl) { return r_H5Lexists(hid(loc), name, hid(lapl)); }
int H5Lmove(int src, const char *src_name, int dst, const char *dst_name, int lcpl, int lapl)
{
    return r_H5Lmove(hid(src), src_name, hid(dst), dst_name, hid(lcpl), hid(lapl));
}
int H5Lcopy(int src, const char *src_name, int dst, const char *dst_name, int lcpl, int lapl)
{
    return r_H5Lcopy(hid(src), src_name, hid(dst), dst_name, hid(lcpl), hid(lapl));
}
int H5Ldelete(int loc, const char *name, int lapl) { return r_H5Ldelete(hid(loc), name, hid(lapl)); }

/* ---- H5O ---- */

int H5Oopen(int loc, const char *name, int lapl) { return iid(r_H5Oopen(hid(loc), name, hid(lapl))); }
int H5Oclose(int obj) { return r_H5Oclose(hid(obj)); }
int H5Ocopy(int src, const char *src_name, int dst, const char *dst_name, int ocpypl, int lcpl)
{
    return r_H5Ocopy(hid(src), src_name, hid(dst), dst_name, hid(ocpypl), hid(lcpl));
}
int H5Oget_info_by_name(int loc, const char *name, void *info, int lapl)
{
    return r_H5Oget_info_by_name1(hid(loc), name, info, hid(lapl));
}

/* ---- H5R ---- */

int H5Rcreate(void *ref, int loc, const char *name, int type, int space)
{
    return r_H5Rcreate(ref, hid(loc), name, type, hid(space));
}
int H5Rdereference(int obj, int type, const void *ref) { return iid(r_H5Rdereference2(hid(obj), 0, type, ref)); }
int H5Rget_obj_type2(int id, int type, const void *ref, int *obj_type)
{
    return r_H5Rget_obj_type2(hid(id), type, ref, obj_type);
}

/* ---- H5S ---- */

int H5Screate_simple(int rank, const hsize_t *dims, const hsize_t *maxdims)
{
    return iid(r_H5Screate_simple(rank, dims, maxdims));
}
int H5Sclose(int space) { return r_H5Sclose(hid(space)); }
int64_t H5Sget_simple_extent_npoints(int space) { return r_H5Sget_simple_extent_npoints(hid(space)); }
int H5Sget_simple_extent_dims(int space, hsize_t *dims, hsize_t *maxdims)
{
    return r_H5Sget_simple_extent_dims(hid(space), dims, maxdims);
}

/* ---- H5T ---- */

int H5Tcopy(int type) { return iid(r_H5Tcopy(hid(type))); }
int H5Tcreate(int type_class, uint64_t size) { return iid(r_H5Tcreate(type_class, size)); }
int H5Tclose(int type) { return r_H5Tclose(hid(type)); }
int H5Tset_size(int type, uint64_t size) { return r_H5Tset_size(hid(type), size); }
uint64_t H5Tget_size(int type) { return r_H5Tget_size(hid(type)); }
int H5Tset_cset(int type, int cset) { return r_H5Tset_cset(hid(type), cset); }
int H5Tget_cset(int type) { return r_H5Tget_cset(hid(type)); }
int H5Tget_nmembers(int type) { return r_H5Tget_nmembers(hid(type)); }
char *H5Tget_member_name(int type, uint64_t index) { return r_H5Tget_member_name(hid(type), index); }
int H5Tget_member_type(int type, uint64_t index) { return iid(r_H5Tget_member_type(hid(type), index)); }
uint64_t H5Tget_member_offset(int type, uint64_t index) { return r_H5Tget_member_offset(hid(type), index); }
int H5Tequal(int left, int right) { return r_H5Tequal(hid(left), hid(right)); }
int H5Tinsert(int parent, const char *name, uint64_t offset, int member)
{
    return r_H5Tinsert(hid(parent), name, offset, hid(member));
}

/* ---- H5TB, the high-level table library ---- */

int H5TBmake_table(const char *title, int loc, const char *name, hsize_t nfields, hsize_t nrecords,
                   uint64_t type_size, const char **field_names, const size_t *field_offset, const int *field_types,
                   hsize_t chunk_size, void *fill_data, int compress, const void *buf)
{
    hid_t types[nfields];
    for (hsize_t i = 0; i < nfields; i++)
        types[i] = hid(field_types[i]);
    return r_H5TBmake_table(title, hid(loc), name, nfields, nrecords, type_size, field_names, field_offset, types,
                            chunk_size, fill_data, compress, buf);
}
int H5TBread_table(int loc, const char *name, uint64_t type_size, const size_t *offsets, const size_t *sizes,
                   void *buf)
{
    return r_H5TBread_table(hid(loc), name, type_size, offsets, sizes, buf);
}
int H5TBget_table_info(int loc, const char *name, hsize_t *nfields, hsize_t *nrecords)
{
    return r_H5TBget_table_info(hid(loc), name, nfields, nrecords);
}
int H5TBinsert_record(int loc, const char *name, hsize_t start, hsize_t nrecords, uint64_t type_size,
                      const size_t *offsets, const size_t *sizes, void *buf)
{
    return r_H5TBinsert_record(hid(loc), name, start, nrecords, type_size, offsets, sizes, buf);
}
int H5TBdelete_record(int loc, const char *name, hsize_t start, hsize_t nrecords)
{
    return r_H5TBdelete_record(hid(loc), name, start, nrecords);
}
int H5TBget_field_info(int loc, const char *name, char **field_names, size_t *sizes, size_t *offsets,
                       size_t *type_size)
{
    return r_H5TBget_field_info(hid(loc), name, field_names, sizes, offsets, type_size);
}
int H5TBwrite_fields_index(int loc, const char *name, hsize_t nfields, const int *field_index, hsize_t start,
                           hsize_t nrecords, uint64_t type_size, const size_t *offsets, const size_t *sizes,
                           const void *buf)
{
    return r_H5TBwrite_fields_index(hid(loc), name, nfields, field_index, start, nrecords, type_size, offsets, sizes,
                                    buf);
}
int H5TBread_fields_index(int loc, const char *name, hsize_t nfields, const int *field_index, hsize_t start,
                          hsize_t nrecords, uint64_t type_size, const size_t *offsets, const size_t *sizes, void *buf)
{
    return r_H5TBread_fields_index(hid(loc), name, nfields, field_index, start, nrecords, type_size, offsets, sizes,
                                   buf);
}
int H5TBwrite_fields_name(int loc, const char *name, const char *field_names, hsize_t start, hsize_t nrecords,
                          uint64_t type_size, const size_t *offsets, const size_t *sizes, const void *buf)
{
    return r_H5TBwrite_fields_name(hid(loc), name, field_names, start, nrecords, type_size, offsets, sizes, buf);
}
int H5TBread_fields_name(int loc, const char *name, const char *field_names, hsize_t start, hsize_t nrecords,
                         uint64_t type_size, const size_t *offsets, const size_t *sizes, void *buf)
{
    return r_H5TBread_fields_name(hid(loc), name, field_names, start, nrecords, type_size, offsets, sizes, buf);
}
