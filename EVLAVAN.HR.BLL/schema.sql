-- The local database of the HR client, applied on first open.
CREATE TABLE IF NOT EXISTS resume_info_p (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    resumeId TEXT NOT NULL,
    jobId TEXT,
    sex INTEGER,
    job_year INTEGER,
    age INTEGER,
    city TEXT,
    education TEXT,
    jobName TEXT,
    re_jobtime TEXT,
    re_jobname TEXT,
    re_company TEXT,
    sendDate INTEGER,
    name TEXT,
    resume_address TEXT,
    pageTurnFlag TEXT,
    resumeType INTEGER,
    lastModifyDate INTEGER,
    uid INTEGER,
    gid INTEGER,
    account TEXT,
    create_date INTEGER,
    modify_date INTEGER,
    status INTEGER NOT NULL DEFAULT 0,
    delstatus INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS upload_file_info (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    uid INTEGER,
    teamId INTEGER,
    resumeId TEXT,
    account TEXT,
    source INTEGER,
    type INTEGER
);

CREATE TABLE IF NOT EXISTS thd_job (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    uid INTEGER,
    gid INTEGER,
    account TEXT,
    jobId TEXT,
    jobName TEXT,
    company TEXT,
    city TEXT,
    salary TEXT,
    education TEXT,
    description TEXT,
    create_date INTEGER,
    state INTEGER NOT NULL DEFAULT 0
);
